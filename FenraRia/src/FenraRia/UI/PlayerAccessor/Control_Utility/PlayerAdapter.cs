/*
 * Sends export, configure and upgrade jobs for a list of players to ManagerService.PlayerManager
 * and returns the players whose job the manager refused, so an empty array means every job was
 * accepted. Configure and Upgrade cancel the players' jobs instead when the action is anything but
 * Start. VerifyAspectRatio reads the manager's current status list, turns each player's flat
 * settings array into a dictionary and returns the players whose aspect_ratio setting differs from
 * the one requested. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Security.Cryptography;
using ZennoLix.Device;
using System.Windows.Threading;
using System.Windows;



namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    public class PlayerAdapter
    {
        #region PlayerJob 操作
        public static Guid[] Export(Guid[] Guids, Dictionary<string, DeviceFile> ExportList)
        {
            List<Guid> FailJobList = new List<Guid>();           
            Dictionary<string, DeviceFile> file_dic= new Dictionary<string,DeviceFile>();
            
            //複製過去才不會被改到
            foreach (KeyValuePair<string, DeviceFile> kv in ExportList)
            {
                // Every player's job below receives this one copy, and no key can clash because
                // the keys come from another dictionary.
                file_dic.Add(kv.Key, kv.Value);
            }
            //送工作
            foreach (Guid player_uuid in Guids)
            {
                if (!ManagerService.PlayerManager.NewJobExport(player_uuid, file_dic))
                {
                    FailJobList.Add(player_uuid);
                }
            }
         
            return FailJobList.ToArray();
        }

        public static Guid[] Configure(NetworkActionEventArgs.ActionMode Action, Guid[] Guids, Dictionary<string, string> ConfigDatas)
        {
            List<Guid> FailJobList = new List<Guid>();
            if (Action == NetworkActionEventArgs.ActionMode.Start)
            {
                foreach (Guid player_uuid in Guids)
                {
                    if (!ManagerService.PlayerManager.NewJobConfigure(player_uuid, ConfigDatas))
                    {
                        FailJobList.Add(player_uuid);
                    }
                }
            }
            else
            {
                // The cancel path collects no failures, so the returned array is always empty
                // here.
                PlayerAdapter.CancelJob(Guids);
            }
            return FailJobList.ToArray();
        }
        public static Guid[] Upgrade(NetworkActionEventArgs.ActionMode Action, Guid[] Guids, string FirmwarePath)
        {
            List<Guid> FailJobList = new List<Guid>();
            if (Action == NetworkActionEventArgs.ActionMode.Start)
            {
                foreach (Guid player_uuid in Guids)
                {
                    if (!ManagerService.PlayerManager.NewJobUpgrade(player_uuid, FirmwarePath))
                    {
                        FailJobList.Add(player_uuid);
                    }
                }
            }
            else
            {
                PlayerAdapter.CancelJob(Guids);
            }
            return FailJobList.ToArray();
        }
        /// <summary>
        /// Returns nothing, and the outcome of CancalJob for each player is not checked.
        /// </summary>
        public static void CancelJob(Guid[] Guids)
        {
            foreach (Guid player_uuid in Guids)
            {
                ManagerService.PlayerManager.CancalJob(player_uuid);
            }
        }
        #endregion

        #region Utility
        private static Dictionary<Guid, ZennoLix.Panda.PlayerStatus> GetPlayersDic()
        {
            //做一個字典
            Dictionary<Guid, ZennoLix.Panda.PlayerStatus> str_dic = new Dictionary<Guid, ZennoLix.Panda.PlayerStatus>();

            //value是陣列自己轉字典
            foreach (ZennoLix.Panda.PlayerStatus status in ManagerService.PlayerManager.PlayerStatus)
            {
                // Uuids must be unique in the status list, because Add throws ArgumentException on
                // a repeated key.
                str_dic.Add(status.Uuid, status);
            }
            return str_dic;
        }

        private static Dictionary<string, string> GetSettings(ZennoLix.Panda.PlayerStatus status)
        {
            Dictionary<string, string> to_return_dic = new Dictionary<string, string>();
            // The array holds alternating entries, with the key at an even index and its value at
            // the next index. When a key repeats, the first value wins, e.g.
            // {"aspect_ratio","16:9","aspect_ratio","4:3"} yields aspect_ratio = 16:9.
            for (int i = 0; i < status.Settigns.Length; i+=2)
            {
                if (!to_return_dic.ContainsKey(status.Settigns[i]))
                {
                    to_return_dic.Add(status.Settigns[i], status.Settigns[i + 1]);
                }
            }
            return to_return_dic;
        }

        #endregion
        #region 檢查長寬比
        public static Guid[] VerifyAspectRatio(Guid[] Guids, string AspectRatio)
        {
            Dictionary<Guid, ZennoLix.Panda.PlayerStatus> play_str_dic = GetPlayersDic();
            List<Guid> _Guids = new List<Guid>();
            Dictionary<string, string> _setting_dic;

            foreach (Guid _id in Guids)
            {
                // Every Guid passed in must be in the status list, or the indexer throws
                // KeyNotFoundException.
                _setting_dic = GetSettings(play_str_dic[_id]);
                // Players with no aspect_ratio setting are not reported, so only a known but
                // different ratio counts as a mismatch. The comparison is exact and
                // case-sensitive, e.g. a stored "16:10" against a requested "16:9" is reported.
                if (_setting_dic.ContainsKey("aspect_ratio"))
                {
                    //檢查長寬比
                    if (_setting_dic["aspect_ratio"] != AspectRatio)
                    {
                        _Guids.Add(_id);
                    }
                }
            }
            return _Guids.ToArray();
        }
        #endregion
    }
}
