/*
 * Keeps the list of network players and runs at most one job per player on a background thread. A
 * UPnP description enters through _add, which creates or updates a PlayerEntry under m_Lock;
 * _refresh then logs in through the model's driver to set the online state, the firmware version
 * and the settings. A job request passes through NewJob* and _new_job, which checks the player
 * under the lock, marks it Pending and starts a worker. The worker runs _run, which moves the job
 * to Executing, calls the export, configure or upgrade work and records the outcome. The work
 * calls _progress between steps, and _progress throws JobCanceledException once the job's
 * JobControl has Abort set. m_Lock guards the list, the filter and the Pending/Executing/Canceled
 * transitions, while a player's log and settings are locked on their own objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ZennoLix.Adapi20.Console;
using ZennoLix.Device;
using ZennoLix.FenraRia.DeviceControlDriver;
using ZennoLix.Net;
using ZennoLix.Panda.Configuration;

namespace ZennoLix.Panda.PlayerSupport
{
    /// <summary>
    /// The players of the network screens: found by SSDP (AutoDetect) or by address (AddPlayer),
    /// each with its PlayerStatus, and the jobs sent to them (export, configure, upgrade). Each job
    /// runs on a thread of its own and reports its state, progress and log through the player's
    /// PlayerStatus; StatusChanged is raised on that thread (or the caller's) after every change.
    /// A player is reached through the driver of its model's DeviceApi: LanModeAPI (LanModeApi),
    /// T_XMPDeviceControl (Adapi10) or the ADAPI 2.0 Adapter (Adapi20). Configure and upgrade go
    /// over the LAN mode API only: the ADAPI players take their settings and firmware from a USB
    /// folder (LocalAdapter), and their profiles offer no such network job.
    /// </summary>
    public class PlayerManager
    {
        /// <summary>
        /// The asks of one job; a new job gets a new one, so cancelling an old job never touches
        /// its retry.
        /// </summary>
        private class JobControl
        {
            /// <summary>
            /// Volatile because CancalJob and RemovePlayer set it on a caller's thread while the
            /// worker reads it without the lock, in _progress and in the ADAPI 2.0 upload callback.
            /// </summary>
            public volatile bool Abort;
        }

        /// <summary>
        /// Joins a player's live status with the caller's metadata and the JobControl of its latest
        /// job. Job stays set after the job ends, so cancelling a finished job only flags a control
        /// nothing reads any more.
        /// </summary>
        private class PlayerEntry
        {
            /// <summary>
            /// The same object the PlayerStatus property hands out, so callers see the workers'
            /// writes as they happen.
            /// </summary>
            public PlayerStatus Status;
            /// <summary>
            /// Only GetPlayerMetadata and SetPlayerMetadata use it, both under m_Lock; the manager
            /// itself never acts on it.
            /// </summary>
            public Dictionary<string, string> Metadata = new Dictionary<string, string>();
            /// <summary>
            /// Null until the player's first job; _new_job replaces it with each new job.
            /// </summary>
            public JobControl Job;
        }

        /// <summary>
        /// A job step found the job cancelled.
        /// </summary>
        private class JobCanceledException : Exception
        {
        }

        #region member field

        // The places a player's UPnP description is asked for, in the order the drivers use them:
        // DeviceFinder.FindByHost (LAN mode, ADAPI 1.0), then Adapter.UpnpDescriptionUri (ADAPI 2.0).
        private static readonly string[] c_DescriptionPaths = { "/nmpdesc.xml", "/xmpdesc.xml", "/upnphost/desc.xml" };

        // Settings after which a player must restart to use them (as the old configure dialog did);
        // video_format only on an HMP.
        private static readonly string[] c_RebootSettings = { "dhcp", "dhcp_class", "dns", "domain", "gateway", "netmask", "routing_table", "mode", "central", "http_proxy", "ftp_proxy" };

        /// <summary>
        /// Seconds SyncDiscover listens for SSDP answers, so AutoDetect takes at least this long.
        /// </summary>
        private const int c_DiscoverSeconds = 5;
        /// <summary>
        /// Passed to WaitReboot after the firmware upload. If the wait runs out, the player is
        /// marked Missing and the upgrade fails.
        /// </summary>
        private const int c_RebootSeconds = 400;

        /// <summary>
        /// Kept in the order the players were found; it is read and changed only under m_Lock, and
        /// holds only players whose model passed _add's checks.
        /// </summary>
        private readonly List<PlayerEntry> m_Players = new List<PlayerEntry>();
        /// <summary>
        /// Also makes _new_job's busy check and CancalJob's Pending-to-Canceled switch atomic with
        /// _run's switch to Executing.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Searched by Type in _product_player, where the first player of a type decides.
        /// </summary>
        private readonly Player[] m_ProductModels;
        /// <summary>
        /// Given only to players that are new to the list; a known player keeps the password it
        /// has.
        /// </summary>
        private readonly string m_DefaultPassword;
        private readonly IPEndPoint[] m_DiscoveryTargets;
        /// <summary>
        /// Stays false until SetModelFilter succeeds, so m_ModelFilter is ignored until then.
        /// </summary>
        private bool m_IsFiltered;
        private DeviceType m_ModelFilter = DeviceType.Unknown;

        #endregion

        /// <summary>
        /// Raised outside m_Lock on whichever thread made the change: a job worker, a
        /// password-check thread or the caller's own thread.
        /// </summary>
        public event EventHandler<EventArgs> StatusChanged;

        /// <summary>
        /// productModels: the product's players (AMSettings.ProductModels); only their models are
        /// listed, and only the jobs their profile's NETWORK group enables are taken.
        /// defaultPassword: the password a newly found player is tried with
        /// (AMSettings.PlayerDefaultPassword). discoveryTargets: where AutoDetect sends its SSDP
        /// search (AMSettings.DiscoveryTargets); null keeps UpnpDiscover's broadcast and multicast
        /// targets. The player profiles (PlayerProfilePool) must be loaded first, as they tell a
        /// player's model from its UUID.
        /// </summary>
        public PlayerManager(Player[] productModels, string defaultPassword, IPEndPoint[] discoveryTargets)
        {
            // Null arguments become empty values, so later loops and password assignments need no
            // null checks.
            m_ProductModels = productModels ?? new Player[0];
            m_DefaultPassword = defaultPassword ?? string.Empty;
            // Left as given; null tells UpnpDiscover to use its own targets.
            m_DiscoveryTargets = discoveryTargets;
        }

        #region public property

        /// <summary>
        /// The players of the model set by SetModelFilter (all of them before it is first set), in
        /// the order they were found. The list is a copy; its PlayerStatus objects are live.
        /// </summary>
        public List<PlayerStatus> PlayerStatus
        {
            get
            {
                // A new list is built on each read, so callers can walk it without holding m_Lock.
                List<PlayerStatus> list = new List<PlayerStatus>();
                lock (m_Lock)
                {
                    foreach (PlayerEntry entry in m_Players)
                    {
                        // Before SetModelFilter every player is listed; after it, only players
                        // whose Type equals the filter.
                        if (!m_IsFiltered || entry.Status.Type == m_ModelFilter)
                        {
                            list.Add(entry.Status);
                        }
                    }
                }
                return list;
            }
        }

        public int PlayerPendingCount
        {
            // Counts players whose current job is Pending, under m_Lock; a player that is being
            // added is counted only once it is in m_Players.
            get { return _count_jobs(JobState.Pending); }
        }

        public int PlayerExecutingCount
        {
            get { return _count_jobs(JobState.Executing); }
        }

        #endregion

        #region players

        /// <summary>
        /// Searches the network for players (SSDP on the discovery targets, about 5 s), adds or
        /// updates each one found and checks its login; a listed player that did not answer is
        /// checked too, so one that stopped reads Missing. Blocks until done.
        /// </summary>
        public void AutoDetect()
        {
            // Any player logged into during this call gets a LastMoniterTime later than start; the
            // second pass uses this to find players that were not.
            DateTime start = DateTime.Now;
            UpnpDiscover discover = new UpnpDiscover(m_DiscoveryTargets);
            // Blocks for c_DiscoverSeconds while answers are collected.
            discover.SyncDiscover(c_DiscoverSeconds);
            foreach (UpnpDeviceDescription description in discover.DeviceList)
            {
                // Each answer is logged into inline, one after another, so AutoDetect's time grows
                // with the number of players found.
                _add(description);
            }
            List<PlayerEntry> players;
            lock (m_Lock)
            {
                // A copy, so the network logins below run without holding m_Lock.
                players = new List<PlayerEntry>(m_Players);
            }
            foreach (PlayerEntry entry in players)
            {
                // Example: a player that answered at start + 2 s was refreshed by _add, so its
                // time is newer and it is skipped. A silent one keeps its old time, is checked,
                // and _offline marks it Missing. A busy player is left to its job.
                if (entry.Status.LastMoniterTime < start && !_is_busy(entry))
                {
                    _refresh(entry);
                }
            }
            // One event after the whole search, not one per player.
            _raise_status_changed();
        }

        /// <summary>
        /// Reads the player's UPnP description at ip:port, adds it (or updates the player with that
        /// UUID) and checks its login. False when no supported player answers there. Blocks.
        /// </summary>
        public bool AddPlayer(string ip, int port)
        {
            // Each path is tried in order until one gives a description.
            foreach (string path in c_DescriptionPaths)
            {
                Uri uri;
                if (!Uri.TryCreate("http://" + ip + ":" + port.ToString(CultureInfo.InvariantCulture) + path, UriKind.Absolute, out uri))
                {
                    return false;
                }
                // A null result moves on to the next path.
                UpnpDeviceDescription description = UpnpDeviceDescription.Parse(uri);
                if (description != null)
                {
                    bool added = _add(description);
                    // Raised whatever _add returns, since _add may already have updated a known
                    // player's host and port.
                    _raise_status_changed();
                    return added;
                }
            }
            return false;
        }

        /// <summary>
        /// A running job of the player is cancelled first.
        /// </summary>
        public void RemovePlayer(Guid uuid)
        {
            // The whole lookup and removal run under the lock, so no job can be started on the
            // player between the two.
            lock (m_Lock)
            {
                PlayerEntry entry = _find(uuid);
                if (entry == null)
                {
                    return;
                }
                if (entry.Job != null)
                {
                    // The worker is not waited for. It keeps its own reference and stops at its
                    // next _progress call.
                    entry.Job.Abort = true;
                }
                // A worker that is still running goes on updating the removed PlayerStatus, but it
                // is no longer listed or counted.
                m_Players.Remove(entry);
            }
            _raise_status_changed();
        }

        /// <summary>
        /// string.Empty for an unknown player or key.
        /// </summary>
        public string GetPlayerMetadata(Guid uuid, string key)
        {
            lock (m_Lock)
            {
                PlayerEntry entry = _find(uuid);
                string value;
                // A null key makes TryGetValue throw ArgumentNullException.
                if (entry != null && entry.Metadata.TryGetValue(key, out value))
                {
                    return value;
                }
                return string.Empty;
            }
        }

        public void SetPlayerMetadata(Guid uuid, string key, string value)
        {
            lock (m_Lock)
            {
                PlayerEntry entry = _find(uuid);
                if (entry != null)
                {
                    // Overwrites any earlier value. An unknown player is ignored, and no
                    // StatusChanged is raised either way.
                    entry.Metadata[key] = value;
                }
            }
        }

        /// <summary>
        /// The password the player is logged in with from now on. Its login is checked again on a
        /// thread of its own (not while a job runs), and StatusChanged tells the result.
        /// </summary>
        public void SetPlayerPassword(Guid uuid, string password)
        {
            PlayerEntry entry;
            lock (m_Lock)
            {
                entry = _find(uuid);
                if (entry == null)
                {
                    return;
                }
                // Stored under the lock, so a later job or refresh builds its driver with the new
                // password; null is stored as empty.
                entry.Status.Password = password ?? string.Empty;
            }
            // The login runs on a separate thread because _refresh blocks on the network.
            Thread check = new Thread(delegate ()
            {
                // While a job is Pending or Executing the login check is skipped, but the event
                // still fires.
                if (!_is_busy(entry))
                {
                    _refresh(entry);
                }
                _raise_status_changed();
            });
            // A background thread, so a check still running does not keep the process alive.
            check.IsBackground = true;
            check.Start();
        }

        /// <summary>
        /// Lists only players of this model from now on. False, and nothing changes, for a model the
        /// product does not offer.
        /// </summary>
        public bool SetModelFilter(DeviceType type)
        {
            // A model the product does not offer leaves the current filter as it is.
            if (_product_player(type) == null)
            {
                return false;
            }
            lock (m_Lock)
            {
                // Nothing in this class turns the filter off again once it is set.
                m_IsFiltered = true;
                m_ModelFilter = type;
            }
            _raise_status_changed();
            return true;
        }

        #endregion

        #region jobs

        /// <summary>
        /// Sends the files to the player: key = local source path, value = the file on the player
        /// (Directory "/" for scripts, "/media" for content). Files already there with the same name
        /// and size are left, other files in /media removed, and the player told to play. False
        /// when the player is unknown, busy, or its model has no network export.
        /// </summary>
        public bool NewJobExport(Guid uuid, Dictionary<string, DeviceFile> files)
        {
            // A null map is refused before any thread starts.
            if (files == null)
            {
                return false;
            }
            // Each player gets its own DeviceFile objects: a driver writes the player's file id
            // into them.
            List<KeyValuePair<string, DeviceFile>> list = new List<KeyValuePair<string, DeviceFile>>();
            foreach (KeyValuePair<string, DeviceFile> pair in files)
            {
                // Copies only Directory and Name, so the caller's DeviceFile objects and other
                // players' jobs never share the instances a driver writes to.
                list.Add(new KeyValuePair<string, DeviceFile>(pair.Key, new DeviceFile(pair.Value.Directory, pair.Value.Name)));
            }
            // "EXPORT" is the module name _is_enabled looks for in the model's profile.
            return _new_job(uuid, JobType.Export, "EXPORT", delegate (PlayerEntry entry, JobControl job)
            {
                _job_export(entry, job, list);
            });
        }

        /// <summary>
        /// Changes the player's settings (nickname, timezone, tzcode, video_format, dhcp, ...,
        /// aspect_ratio); "admin_passwd" changes its password, which the manager then logs in with.
        /// </summary>
        public bool NewJobConfigure(Guid uuid, Dictionary<string, string> settings)
        {
            if (settings == null)
            {
                return false;
            }
            // A copy, so changes the caller makes to the map after the call do not reach the
            // running job.
            Dictionary<string, string> copy = new Dictionary<string, string>(settings);
            // Any map holding admin_passwd is checked against the PASSWORD module, whatever other
            // settings it carries; any other map is checked against CONFIGURE.
            return _new_job(uuid, JobType.Configure, copy.ContainsKey("admin_passwd") ? "PASSWORD" : "CONFIGURE", delegate (PlayerEntry entry, JobControl job)
            {
                _job_configure(entry, job, copy);
            });
        }

        /// <summary>
        /// Sends the firmware package to the player, waits for it to restart and reads its new
        /// version. False also when the file does not exist.
        /// </summary>
        public bool NewJobUpgrade(Guid uuid, string firmwarePath)
        {
            // Checked only when the job is requested; the worker opens the file later.
            if (firmwarePath == null || !File.Exists(firmwarePath))
            {
                return false;
            }
            return _new_job(uuid, JobType.Upgrade, "UPGRADE", delegate (PlayerEntry entry, JobControl job)
            {
                _job_upgrade(entry, job, firmwarePath);
            });
        }

        /// <summary>
        /// A pending job ends Canceled at once; a running one at its next step (an upload in
        /// progress is finished or, with ADAPI 2.0, broken off).
        /// </summary>
        public void CancalJob(Guid uuid)
        {
            // Under the lock, so _run either sees Abort before it moves to Executing or has
            // already moved and gets cancelled at its next step.
            lock (m_Lock)
            {
                PlayerEntry entry = _find(uuid);
                if (entry == null || entry.Job == null)
                {
                    return;
                }
                entry.Job.Abort = true;
                // A Pending job is ended here. An Executing one keeps running until _progress
                // throws, and then _run writes Canceled.
                if (entry.Status.JobState == JobState.Pending)
                {
                    entry.Status.JobState = JobState.Canceled;
                    entry.Status.JobStateMessage = "Canceled";
                    // _run then sees Abort under the lock and returns without touching the status
                    // or logging.
                    _log(entry.Status, "Job canceled before it started.");
                }
            }
            _raise_status_changed();
        }

        #endregion

        #region job run

        /// <summary>
        /// The work a job runs on its worker, given the player's entry and that job's own
        /// JobControl.
        /// </summary>
        private delegate void JobWork(PlayerEntry entry, JobControl job);

        private bool _new_job(Guid uuid, JobType type, string module, JobWork work)
        {
            PlayerEntry entry;
            // A new control for each job, so an Abort left on an earlier job never reaches this
            // one.
            JobControl job = new JobControl();
            lock (m_Lock)
            {
                entry = _find(uuid);
                // The busy and enabled checks share the lock with the Pending assignment, so two
                // requests for one player cannot both pass.
                if (entry == null || _is_busy(entry) || !_is_enabled(entry.Status.Type, module))
                {
                    return false;
                }
                entry.Job = job;
                // State, message and progress are reset before the worker exists, so listeners
                // never see the previous job's values on a Pending job.
                entry.Status.JobState = JobState.Pending;
                entry.Status.JobStateMessage = "Waiting";
                entry.Status.JobProgressPercentage = 0;
                // Records the job kind by its enum name, for example "Export" or "Upgrade".
                entry.Status.MutableJobProperty["type"] = type.ToString();
            }
            // One thread per job; jobs on different players run in parallel with no limit.
            Thread worker = new Thread(delegate ()
            {
                _run(entry, job, type, work);
            });
            worker.IsBackground = true;
            // The thread name is the job kind followed by the player's UUID, which tells the
            // workers apart in a debugger.
            worker.Name = type.ToString() + " " + uuid.ToString();
            worker.Start();
            // Raised after Start, so the worker may already have raised events of its own.
            _raise_status_changed();
            return true;
        }

        private void _run(PlayerEntry entry, JobControl job, JobType type, JobWork work)
        {
            PlayerStatus status = entry.Status;
            lock (m_Lock)
            {
                // Pairs with CancalJob: if the cancel came first, the job is already marked
                // Canceled and logged, so the worker ends silently.
                if (job.Abort)
                {
                    // CancalJob already ended it.
                    return;
                }
                status.JobState = JobState.Executing;
            }
            _log(status, type.ToString() + " started.");
            JobState end;
            string message;
            try
            {
                // The first step checks Abort again, which catches a cancel that arrived just
                // after the switch to Executing.
                _progress(entry, job, 0, "Connecting");
                work(entry, job);
                end = JobState.Completed;
                message = "Completed";
            }
            catch (JobCanceledException)
            {
                // Thrown by _progress when it finds Abort set at a step.
                end = JobState.Canceled;
                message = "Canceled";
            }
            catch (Exception e)
            {
                // Any other error raised after Abort was set counts as a cancel. Example: an ADAPI
                // 2.0 upload broken off by the abort callback returns false, _fail throws, and the
                // job ends Canceled instead of Failed.
                end = job.Abort ? JobState.Canceled : JobState.Failed;
                message = job.Abort ? "Canceled" : e.Message;
            }
            // The final state is written under the lock so _is_busy callers that also lock see it
            // complete.
            lock (m_Lock)
            {
                status.JobState = end;
                status.JobStateMessage = message;
                if (end == JobState.Completed)
                {
                    // Only Completed forces 100; Failed and Canceled keep the percentage of the
                    // last step reached.
                    status.JobProgressPercentage = 100;
                }
            }
            // Gives log lines such as "Export completed.", "Configure canceled." or "Upgrade
            // failed: Sending the firmware failed.".
            _log(status, type.ToString() + " " + end.ToString().ToLowerInvariant() + (end == JobState.Failed ? ": " + message : "."));
            _raise_status_changed();
        }

        /// <summary>
        /// Reports a step, or ends the job as Canceled when it was asked to stop.
        /// </summary>
        private void _progress(PlayerEntry entry, JobControl job, int percent, string message)
        {
            // Checked before anything is written, so a cancelled job keeps the message and
            // percentage of the last step it finished.
            if (job.Abort)
            {
                throw new JobCanceledException();
            }
            // Written without m_Lock; only this job's worker writes progress while the job is
            // Executing.
            entry.Status.JobProgressPercentage = percent;
            entry.Status.JobStateMessage = message;
            _log(entry.Status, message);
            _raise_status_changed();
        }

        /// <summary>
        /// Every driver failure becomes an InvalidOperationException whose Message becomes the
        /// job's final state message in _run.
        /// </summary>
        private static void _fail(string message)
        {
            throw new InvalidOperationException(message);
        }

        private void _job_export(PlayerEntry entry, JobControl job, List<KeyValuePair<string, DeviceFile>> files)
        {
            PlayerStatus status = entry.Status;
            // The normalized paths of every requested file, including ones skipped for a missing
            // source, so those are not deleted as stale. Example: Directory "media" with Name
            // "a.mp4" gives "/media/a.mp4".
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, DeviceFile> pair in files)
            {
                names.Add(_dir(pair.Value.Directory) + "/" + pair.Value.Name);
            }

            // The model's API chooses the driver; each branch logs in, checks the firmware,
            // uploads, starts playback and removes stale files.
            switch (DeviceTypeUtility.ApiOfType(status.Type))
            {
                case DeviceApi.LanModeApi:
                    {
                        LanModeAPI api = _lan_driver(status);
                        try
                        {
                            // Throws through _offline on a wrong password or a silent player, and
                            // also sets status.Version, which the check below reads.
                            _lan_login(status, api);
                            _check_version(status, ZennoLix.Panda.PlayerStatus.ExportRequiredVersion(status.Type));
                            _progress(entry, job, 5, "Opening the player's storage");
                            // Opens storage access for the uploads; PostAccessStorage closes it
                            // only when every step has passed, while Disconnect in finally runs in
                            // every case.
                            if (!api.BeginAccessStorage())
                            {
                                _fail("The player's storage cannot be opened (is it in LAN mode?).");
                            }
                            for (int i = 0; i < files.Count; i++)
                            {
                                string source = files[i].Key;
                                // _lan_dir gives the root as "/", which this driver expects.
                                DeviceFile target = new DeviceFile(_lan_dir(files[i].Value.Directory), files[i].Value.Name);
                                // Progress runs from 10 to below 90 by integer division. Example:
                                // 3 files give 10, 36 (80 * 1 / 3 = 26) and 63; an empty list
                                // skips the loop, so there is no division by zero.
                                _progress(entry, job, 10 + 80 * i / files.Count, "Sending " + target.Name);
                                // A missing local file is logged and skipped rather than failing
                                // the whole job.
                                if (!_source_exists(status, source))
                                {
                                    continue;
                                }
                                DeviceFile same = api.FindFile(source, target);
                                // A match counts only in the same directory, so a copy of the file
                                // under the root does not stand in for one in /media.
                                if (same != null && same.Directory == target.Directory)
                                {
                                    _log(status, target.Name + " is already on the player.");
                                    continue;
                                }
                                if (!api.Upload(source, target, true))
                                {
                                    _fail("Sending " + target.Name + " failed.");
                                }
                            }
                            _progress(entry, job, 90, "Starting playback");
                            // A Play failure fails the job on this API, while the ADAPI 1.0 branch
                            // ignores Play's result.
                            if (!api.Play())
                            {
                                _fail("The player did not start playing.");
                            }
                            _progress(entry, job, 95, "Removing old files");
                            // If the storage list cannot be read, stale removal is skipped without
                            // failing; a failed delete is only logged.
                            if (api.FetchStatus(StatusType.Storage))
                            {
                                List<DeviceFile> stale = new List<DeviceFile>();
                                foreach (DeviceFile f in api.Status.Storage.FileList)
                                {
                                    // Only plain files in /media are candidates, never the root.
                                    // Example: the player holds /media/a.mp4 and /media/old.mp4
                                    // while names holds /media/a.mp4, so only old.mp4 is deleted.
                                    if (f.Type == FileType.File && _dir(f.Directory) == "/media" && !names.Contains("/media/" + f.Name))
                                    {
                                        stale.Add(f);
                                    }
                                }
                                if (stale.Count > 0 && !api.DeleteFiles(stale))
                                {
                                    _log(status, "Old files could not be removed.");
                                }
                            }
                            api.PostAccessStorage();
                        }
                        finally
                        {
                            api.Disconnect();
                        }
                        break;
                    }

                case DeviceApi.Adapi10:
                    {
                        T_XMPDeviceControl api = _xmp_driver(status);
                        try
                        {
                            // Logs in before reading the version, so on a refused login the stored
                            // version is not updated.
                            _xmp_login(status, api);
                            _check_version(status, ZennoLix.Panda.PlayerStatus.ExportRequiredVersion(status.Type));
                            _progress(entry, job, 5, "Reading the player's storage");
                            // Read before the uploads; a failure ends the job before any file is
                            // sent.
                            if (!api.FetchStatus(StatusType.Storage))
                            {
                                _fail("The player's storage cannot be read.");
                            }
                            for (int i = 0; i < files.Count; i++)
                            {
                                string source = files[i].Key;
                                // This driver takes the directory without slashes: "/media"
                                // becomes "media" and the root becomes "".
                                DeviceFile target = new DeviceFile(_dir(files[i].Value.Directory).Trim('/'), files[i].Value.Name);
                                _progress(entry, job, 10 + 80 * i / files.Count, "Sending " + target.Name);
                                if (!_source_exists(status, source))
                                {
                                    continue;
                                }
                                // Any match counts here, with no directory comparison, unlike the
                                // LAN mode branch.
                                if (api.FindFile(source, target) != null)
                                {
                                    _log(status, target.Name + " is already on the player.");
                                    continue;
                                }
                                if (!api.Upload(source, target, false))
                                {
                                    _fail("Sending " + target.Name + " failed.");
                                }
                            }
                            _progress(entry, job, 90, "Starting playback");
                            // The result is not checked, so the job goes on even if playback did
                            // not start.
                            api.Play();
                            _progress(entry, job, 95, "Removing old files");
                            if (api.FetchStatus(StatusType.Storage))
                            {
                                List<DeviceFile> stale = new List<DeviceFile>();
                                foreach (DeviceFile f in api.Status.Storage.FileList)
                                {
                                    // No file-type filter here, unlike the LAN mode branch; every
                                    // /media entry not requested counts as stale.
                                    if (_dir(f.Directory) == "/media" && !names.Contains("/media/" + f.Name))
                                    {
                                        stale.Add(f);
                                    }
                                }
                                if (stale.Count > 0 && !api.DeleteFiles(stale))
                                {
                                    _log(status, "Old files could not be removed.");
                                }
                            }
                        }
                        finally
                        {
                            api.Disconnect();
                        }
                        break;
                    }

                case DeviceApi.Adapi20:
                    {
                        // Adapter is used directly for Play and through IDeviceDriver for login,
                        // listing, upload and delete.
                        Adapter api = Adapter.Create(status.Host, status.Port);
                        IDeviceDriver driver = api;
                        try
                        {
                            // Also reads the player's settings into the status, as every ADAPI 2.0
                            // login here does.
                            _adapi_login(status, driver);
                            _check_version(status, ZennoLix.Panda.PlayerStatus.ExportRequiredVersion(status.Type));
                            _progress(entry, job, 5, "Reading the player's storage");
                            // The array returned here is the only storage listing, taken before
                            // any upload; it serves both the same-file check and the stale list
                            // below. A null result fails the job.
                            DeviceFile[] existing = driver.FindFile(new DeviceFile(string.Empty, string.Empty, FileType.File, 0, 0, DateTime.MinValue, string.Empty), true);
                            if (existing == null)
                            {
                                _fail("The player's storage cannot be read.");
                            }
                            // The last .smil among the requested files becomes the script to play;
                            // with no .smil, Play is not called at all.
                            DeviceFile script = null;
                            for (int i = 0; i < files.Count; i++)
                            {
                                string source = files[i].Key;
                                DeviceFile target = files[i].Value;
                                _progress(entry, job, 10 + 80 * i / files.Count, "Sending " + target.Name);
                                if (target.Name.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Recorded before the source check, so a script whose local
                                    // file is missing is still played if it is on the player.
                                    script = target;
                                }
                                if (!_source_exists(status, source))
                                {
                                    continue;
                                }
                                bool same = false;
                                foreach (DeviceFile f in existing)
                                {
                                    // A file counts as already sent when its normalized directory,
                                    // name and size equal the local file's. Example: /media/a.mp4
                                    // with the same byte length on both sides is skipped.
                                    if (_dir(f.Directory) == _dir(target.Directory) && f.Name == target.Name && f.Size == new FileInfo(source).Length)
                                    {
                                        same = true;
                                    }
                                }
                                if (same)
                                {
                                    _log(status, target.Name + " is already on the player.");
                                    continue;
                                }
                                // The callback lets the driver stop the transfer once Abort is
                                // set; the false result then goes through _fail, and _run reports
                                // Canceled.
                                if (!driver.Upload(source, target, delegate () { return job.Abort; }))
                                {
                                    _fail("Sending " + target.Name + " failed.");
                                }
                            }
                            _progress(entry, job, 90, "Starting playback");
                            if (script != null && !api.Play(script))
                            {
                                _fail("The player did not start playing.");
                            }
                            _progress(entry, job, 95, "Removing old files");
                            List<DeviceFile> stale = new List<DeviceFile>();
                            foreach (DeviceFile f in existing)
                            {
                                // Uses the listing from before the upload, so files sent in this
                                // job are never in it.
                                if (_dir(f.Directory) == "/media" && !names.Contains("/media/" + f.Name))
                                {
                                    stale.Add(f);
                                }
                            }
                            if (stale.Count > 0 && !driver.DeleteFiles(stale.ToArray()))
                            {
                                _log(status, "Old files could not be removed.");
                            }
                        }
                        finally
                        {
                            // Logout runs whether the job succeeds, fails or is cancelled.
                            driver.Logout();
                        }
                        break;
                    }

                default:
                    // Models of an unknown API fail the job with a message naming the type.
                    _fail("No driver for " + status.Type.ToString() + ".");
                    break;
            }
        }

        private void _job_configure(PlayerEntry entry, JobControl job, Dictionary<string, string> settings)
        {
            PlayerStatus status = entry.Status;
            // Stays null when no password is asked for; an empty string is still sent as a
            // password change.
            string password = null;
            // Every requested setting except admin_passwd.
            Dictionary<string, string> changes = new Dictionary<string, string>();
            bool reboot = false;
            foreach (KeyValuePair<string, string> pair in settings)
            {
                if (pair.Key == "admin_passwd")
                {
                    password = pair.Value;
                    continue;
                }
                changes.Add(pair.Key, pair.Value);
                // Example: {nickname, timezone} needs no restart; adding dns sets reboot, and
                // video_format sets it only on an HMP.
                if (Array.IndexOf(c_RebootSettings, pair.Key) >= 0 || (pair.Key == "video_format" && status.Type == DeviceType.HMP))
                {
                    reboot = true;
                }
            }

            // Only the LAN mode API can configure; every other model fails in the default branch.
            switch (DeviceTypeUtility.ApiOfType(status.Type))
            {
                case DeviceApi.LanModeApi:
                    {
                        LanModeAPI api = _lan_driver(status);
                        _lan_login(status, api);
                        // Set once Reboot succeeds, so Disconnect is not called on a player that
                        // is already restarting.
                        bool rebooted = false;
                        try
                        {
                            // Runs after the login above, which has just set status.Version.
                            _check_version(status, ZennoLix.Panda.PlayerStatus.ConfigureRequiredVersion(status.Type));
                            // The order is password, then settings, then reading the settings
                            // back, then the restart.
                            if (password != null)
                            {
                                _progress(entry, job, 20, "Changing the password");
                                if (!api.ChangePassword(password))
                                {
                                    _fail("The password was not changed.");
                                }
                                // Updated only after the player accepts the change, so every later
                                // login uses the new password.
                                status.Password = password;
                            }
                            if (changes.Count > 0)
                            {
                                _progress(entry, job, 50, "Applying the settings");
                                // All settings go into one configuration, each by its own key, and
                                // are sent in a single SubmitConfig.
                                DeviceConfiguration config = new DeviceConfiguration();
                                foreach (KeyValuePair<string, string> pair in changes)
                                {
                                    config.SetCustom(pair.Key, pair.Value);
                                }
                                if (!api.SubmitConfig(config))
                                {
                                    _fail("The settings were not applied.");
                                }
                            }
                            _progress(entry, job, 80, "Reading the settings");
                            // Reading back is best effort: a failed read leaves the old settings
                            // and does not fail the job.
                            if (api.FetchConfig())
                            {
                                // Replaces the whole settings set, and may rename the player
                                // through its nickname.
                                _set_settings(status, api.Configuration.ToDictionary());
                            }
                            // The restart comes last so the read-back above still reaches the
                            // player.
                            if (reboot)
                            {
                                _progress(entry, job, 90, "Restarting the player");
                                if (!api.Reboot())
                                {
                                    _fail("The player did not restart.");
                                }
                                rebooted = true;
                            }
                        }
                        finally
                        {
                            if (!rebooted)
                            {
                                api.Disconnect();
                            }
                        }
                        break;
                    }

                default:
                    // ADAPI 1.0 and 2.0 players end here with "No driver for ...".
                    _fail("No driver for " + status.Type.ToString() + ".");
                    break;
            }
        }

        private void _job_upgrade(PlayerEntry entry, JobControl job, string firmware)
        {
            PlayerStatus status = entry.Status;
            switch (DeviceTypeUtility.ApiOfType(status.Type))
            {
                case DeviceApi.LanModeApi:
                    {
                        LanModeAPI api = _lan_driver(status);
                        // The firmware upgrade has no _check_version step; the login only
                        // refreshes the version and online state.
                        _lan_login(status, api);
                        try
                        {
                            _progress(entry, job, 10, "Sending the firmware");
                            if (!api.FirmwareUpgrade(firmware))
                            {
                                _fail("Sending the firmware failed.");
                            }
                            _progress(entry, job, 60, "Waiting for the player to restart");
                            // Blocks for up to c_RebootSeconds while the player restarts.
                            if (!api.WaitReboot(c_RebootSeconds))
                            {
                                // Set before _fail, so the status shows the player as gone even
                                // though the job only reports a failure.
                                status.OnlineState = OnlineState.Missing;
                                _fail("The player did not come back after the upgrade.");
                            }
                            _progress(entry, job, 90, "Reading the firmware version");
                            // Its result is not checked; the version changes only when the player
                            // reports a valid one.
                            api.FetchInformation();
                            if (api.Information.FirmwareVersion.isValid())
                            {
                                status.Version = api.Information.FirmwareVersion.ToString();
                            }
                            if (api.FetchConfig())
                            {
                                _set_settings(status, api.Configuration.ToDictionary());
                            }
                            // Marks the player Online with fresh timestamps once it answers after
                            // the restart.
                            _online(status);
                        }
                        finally
                        {
                            api.Disconnect();
                        }
                        break;
                    }

                default:
                    _fail("No driver for " + status.Type.ToString() + ".");
                    break;
            }
        }

        #endregion

        #region drivers

        /// <summary>
        /// A new driver for each job or refresh; no connection is kept between calls.
        /// </summary>
        private static LanModeAPI _lan_driver(PlayerStatus status)
        {
            LanModeAPI api = new LanModeAPI();
            _information(api.Information, status);
            return api;
        }

        private static T_XMPDeviceControl _xmp_driver(PlayerStatus status)
        {
            T_XMPDeviceControl api = new T_XMPDeviceControl();
            _information(api.Information, status);
            return api;
        }

        /// <summary>
        /// Copies the player's address and identity into the driver. The account is always "admin",
        /// and the port is written as an invariant-culture string.
        /// </summary>
        private static void _information(DeviceInformation information, PlayerStatus status)
        {
            information.Host = status.Host;
            information.Port = status.Port.ToString(CultureInfo.InvariantCulture);
            information.Account = "admin";
            information.Password = status.Password;
            information.Type = status.Type;
            information.UUID = status.Uuid;
            information.MAC = status.Mac;
            information.FriendlyName = status.Name;
            information.ModelName = status.Model;
        }

        /// <summary>
        /// Reads the firmware version (login.html) and logs in. A player that answers a ping but
        /// refuses the login has another password.
        /// </summary>
        private static void _lan_login(PlayerStatus status, LanModeAPI api)
        {
            // The version is read before the login, so it is updated even when the login then
            // fails.
            api.FetchInformation();
            if (api.Information.FirmwareVersion.isValid())
            {
                status.Version = api.Information.FirmwareVersion.ToString();
            }
            // A refused login is followed by a Ping: an answering player means a wrong password, a
            // silent one means Missing. _offline throws, so _online is never reached after a
            // refusal.
            if (!api.Connect())
            {
                _offline(status, api.Ping());
            }
            _online(status);
        }

        private static void _xmp_login(PlayerStatus status, T_XMPDeviceControl api)
        {
            if (!api.Connect())
            {
                _offline(status, api.Ping());
            }
            api.FetchInformation();
            if (api.Information.FirmwareVersion.isValid())
            {
                status.Version = api.Information.FirmwareVersion.ToString();
            }
            _online(status);
        }

        /// <summary>
        /// ADAPI 2.0 tells a wrong password (Unauthorized) from a player that does not answer.
        /// </summary>
        private void _adapi_login(PlayerStatus status, IDeviceDriver driver)
        {
            // Only ReturnCode.Ok passes.
            ReturnCode code = driver.Login(status.Password);
            if (code != ReturnCode.Ok)
            {
                // Any code other than Unauthorized, including a failed connection, marks the
                // player Missing.
                _offline(status, code == ReturnCode.Unauthorized);
            }
            // Settings are read during the login, so every ADAPI 2.0 job and refresh updates them.
            _adapi_settings(status, driver);
            _online(status);
        }

        private void _adapi_settings(PlayerStatus status, IDeviceDriver driver)
        {
            // The driver returns names and values alternating in one array; a null result leaves
            // the stored settings untouched.
            string[] pairs = driver.GetSettings();
            if (pairs == null)
            {
                return;
            }
            Dictionary<string, string> settings = new Dictionary<string, string>();
            // Example: ["nickname", "Lobby", "timezone", "UTC"] gives two entries. A trailing
            // unpaired name is dropped by the i + 1 bound, and a repeated name keeps its last
            // value.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                settings[pairs[i]] = pairs[i + 1];
            }
            _set_settings(status, settings);
        }

        private static void _offline(PlayerStatus status, bool isAnswering)
        {
            // The isAnswering flag comes from a Ping or from an Unauthorized code, depending on
            // the driver.
            status.OnlineState = isAnswering ? OnlineState.InvalidPassword : OnlineState.Missing;
            // LastMoniterTime is updated but LastOnlineTime is not, so the last time the player
            // was seen online is kept.
            status.LastMoniterTime = DateTime.Now;
            // Always throws, so a caller of _offline never returns normally from it.
            _fail(isAnswering ? "Invalid password." : "The player does not answer.");
        }

        private static void _online(PlayerStatus status)
        {
            status.OnlineState = OnlineState.Online;
            status.LastMoniterTime = DateTime.Now;
            // Both times are set to the same instant.
            status.LastOnlineTime = status.LastMoniterTime;
        }

        /// <summary>
        /// The player's settings as the screens read them (PlayerStatus.Settigns); "nickname" is
        /// the player's name. The configure dialog sends only the names listed here, so a model
        /// whose profile offers the password change lists "admin_passwd" too, empty.
        /// </summary>
        private void _set_settings(PlayerStatus status, Dictionary<string, string> settings)
        {
            // Cleared and refilled under the dictionary's own lock, so anyone locking it sees
            // either the old set or the new one, never a mix.
            lock (status.MutableSettings)
            {
                status.MutableSettings.Clear();
                foreach (KeyValuePair<string, string> pair in settings)
                {
                    status.MutableSettings[pair.Key] = pair.Value;
                }
                // An empty admin_passwd entry is added whenever the model's profile enables
                // PASSWORD, even though the player never reports it.
                if (_is_enabled(status.Type, "PASSWORD"))
                {
                    status.MutableSettings["admin_passwd"] = string.Empty;
                }
            }
            string nickname;
            // An empty or missing nickname leaves the current name.
            if (settings.TryGetValue("nickname", out nickname) && nickname.Length > 0)
            {
                status.Name = nickname;
            }
            status.LastGetSettingsTime = DateTime.Now;
        }

        /// <summary>
        /// A job is refused by a player whose firmware is older than the model's minimum; a player
        /// that reports no version (ADAPI) is not.
        /// </summary>
        private static void _check_version(PlayerStatus status, DeviceVersion required)
        {
            // A model with no valid minimum version takes the job on any firmware.
            if (required == null || !required.isValid())
            {
                return;
            }
            // A version that DeviceVersion.Parse cannot read gives null, and the job is allowed.
            DeviceVersion version = DeviceVersion.Parse(status.Version);
            if (version != null && version < required)
            {
                _fail("Firmware " + status.Version + " is older than " + required.ToString() + ", the oldest this job works with.");
            }
        }

        private static bool _source_exists(PlayerStatus status, string source)
        {
            if (File.Exists(source))
            {
                return true;
            }
            // The skipped path goes into the player's job log, so the user can see which files
            // were not sent.
            _log(status, source + " is missing, skipped.");
            return false;
        }

        /// <summary>
        /// "/media", "media", "\media" and "/media/" all give "/media"; the root gives "".
        /// </summary>
        private static string _dir(string directory)
        {
            // Backslashes are turned into slashes first. Example: null gives "" and "\media\sub"
            // gives "/media/sub".
            string dir = (directory ?? string.Empty).Replace('\\', '/').Trim('/');
            return dir.Length == 0 ? string.Empty : "/" + dir;
        }

        /// <summary>
        /// The LAN mode API names the root "/" and other folders "/media".
        /// </summary>
        private static string _lan_dir(string directory)
        {
            // Example: "" and "/" give "/", while "media" gives "/media".
            string dir = _dir(directory);
            return dir.Length == 0 ? "/" : dir;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Adds or updates the player a description tells of and checks its login. False for a
        /// description without a UUID, or of a model the product does not offer or no driver speaks.
        /// </summary>
        private bool _add(UpnpDeviceDescription description)
        {
            Guid uuid;
            // A UDN such as "uuid:" followed by a GUID is cut after its first colon; with no
            // colon, IndexOf gives -1 and the whole string is parsed.
            string udn = description.UDN;
            if (!Guid.TryParse(udn.Substring(udn.IndexOf(':') + 1), out uuid))
            {
                return false;
            }
            PlayerEntry entry;
            lock (m_Lock)
            {
                // A known UUID updates the existing entry, so rediscovery never creates a
                // duplicate.
                entry = _find(uuid);
                bool isNew = entry == null;
                if (isNew)
                {
                    entry = new PlayerEntry();
                    entry.Status = new PlayerStatus(uuid);
                    // Only a new player gets the default password; a known one keeps the password
                    // it was last given.
                    entry.Status.Password = m_DefaultPassword;
                }
                // The model and address are always taken from the newest description, so a player
                // that moved to another address is reached there.
                entry.Status.Model = description.ModelName;
                entry.Status.ModelDescription = description.ModelDescription;
                entry.Status.Host = description.Host;
                entry.Status.Port = description.Port;
                // The name is set from the description only while it is empty, preferring the
                // nickname over the friendly name; settings read later can still rename the player
                // through "nickname".
                if (entry.Status.Name.Length == 0)
                {
                    entry.Status.Name = description.IANickname.Length > 0 ? description.IANickname : description.FriendlyName;
                }
                DeviceType type = entry.Status.Type;
                if (DeviceTypeUtility.ApiOfType(type) == DeviceApi.Unknown || _product_player(type) == null)
                {
                    // An unsupported model is refused before it is added, so it is never listed.
                    // An already listed entry has still had its fields updated above.
                    return false;
                }
                if (isNew)
                {
                    m_Players.Add(entry);
                }
            }
            // The login runs outside m_Lock; a busy player is skipped because its job logs in by
            // itself.
            if (!_is_busy(entry))
            {
                _refresh(entry);
            }
            return true;
        }

        /// <summary>
        /// Logs in to learn the player's online state, firmware version and settings.
        /// </summary>
        private void _refresh(PlayerEntry entry)
        {
            PlayerStatus status = entry.Status;
            // Any failure, including _offline's, is written to the player's log instead of being
            // thrown, so AutoDetect goes on with the next player.
            try
            {
                switch (DeviceTypeUtility.ApiOfType(status.Type))
                {
                    case DeviceApi.LanModeApi:
                        {
                            LanModeAPI api = _lan_driver(status);
                            try
                            {
                                _lan_login(status, api);
                                if (api.FetchStatus(StatusType.Common))
                                {
                                    _set_settings(status, api.Configuration.ToDictionary());
                                    // The player's clock is stored only when the driver reports
                                    // one (anything but MinValue), formatted in the current
                                    // culture.
                                    if (api.Status.Time != DateTime.MinValue)
                                    {
                                        status.MutableStatus["localtime"] = api.Status.Time.ToString();
                                    }
                                }
                            }
                            finally
                            {
                                api.Disconnect();
                            }
                            break;
                        }

                    case DeviceApi.Adapi10:
                        {
                            T_XMPDeviceControl api = _xmp_driver(status);
                            try
                            {
                                _xmp_login(status, api);
                                if (api.FetchConfig())
                                {
                                    _set_settings(status, api.Configuration.ToDictionary());
                                }
                            }
                            finally
                            {
                                api.Disconnect();
                            }
                            break;
                        }

                    case DeviceApi.Adapi20:
                        {
                            // For ADAPI 2.0 a refresh is the login, which also reads the settings,
                            // followed by a logout.
                            IDeviceDriver driver = Adapter.Create(status.Host, status.Port);
                            _adapi_login(status, driver);
                            driver.Logout();
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                _log(status, e.Message);
            }
        }

        /// <summary>
        /// A linear search by UUID. Every caller in this class holds m_Lock while calling it.
        /// </summary>
        private PlayerEntry _find(Guid uuid)
        {
            foreach (PlayerEntry entry in m_Players)
            {
                if (entry.Status.Uuid == uuid)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Pending and Executing count as busy; Completed, Failed and Canceled let a new job start.
        /// </summary>
        private static bool _is_busy(PlayerEntry entry)
        {
            JobState state = entry.Status.JobState;
            return state == JobState.Pending || state == JobState.Executing;
        }

        private int _count_jobs(JobState state)
        {
            int count = 0;
            lock (m_Lock)
            {
                foreach (PlayerEntry entry in m_Players)
                {
                    if (entry.Status.JobState == state)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the first product player of that type, or null when the product does not offer
        /// the model.
        /// </summary>
        private Player _product_player(DeviceType type)
        {
            foreach (Player player in m_ProductModels)
            {
                if (player.Type == type)
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// The job's module (EXPORT, CONFIGURE, UPGRADE, PASSWORD) is enabled in the NETWORK group
        /// of the model's profile, and a driver speaks the model's API.
        /// </summary>
        private bool _is_enabled(DeviceType type, string module)
        {
            // No product player, no profile or no driver for the API all mean disabled.
            Player player = _product_player(type);
            if (player == null || player.Profile == null || DeviceTypeUtility.ApiOfType(type) == DeviceApi.Unknown)
            {
                return false;
            }
            foreach (ModuleGroup group in player.Profile.ModuleGroups)
            {
                // The first module with this name in a NETWORK group decides. A module found in no
                // group counts as disabled.
                if (group.Name == "NETWORK")
                {
                    foreach (Module m in group.Modules)
                    {
                        if (m.Name == module)
                        {
                            return m.Enabled;
                        }
                    }
                }
            }
            return false;
        }

        private static void _log(PlayerStatus status, string message)
        {
            // Locked on the log itself, because job workers, refresh threads and CancalJob can
            // append to the same log at once.
            lock (status.MutableLog)
            {
                // Each line is a yyyy-MM-dd HH:mm:ss timestamp in the invariant culture, two
                // spaces, the message and a newline.
                status.MutableLog.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("  ").Append(message).Append(Environment.NewLine);
            }
        }

        private void _raise_status_changed()
        {
            // Copied to a local first, so a handler removed on another thread between the null
            // test and the call cannot cause a null call.
            EventHandler<EventArgs> handler = StatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
