/*
 * Implements IDeviceDriver over a device's HTTP API. Login posts a password grant to the token
 * endpoint and stores the returned access token in the shared AdUri, whose endpoint properties,
 * apart from Auth, append that token to every later request URL. File operations use the device's
 * file endpoints: FindFile filters the list fetched by _player_file_list, Upload creates a file
 * resource when the target has no id and then sends the content as a multipart post, and
 * DeleteFiles posts deletes with retries. Play and PlayCustom start the player app with a SMIL
 * address and switch it to start mode. The Json classes are the response shapes that Json.NET
 * fills, each with its own validity check.
 */
using System;
using System.IO;
using System.Net;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZennoLix.Device;
using ZennoLix.Net;

namespace ZennoLix.Adapi20.Console
{
   public class Adapter : IDeviceDriver
   {
      /// <summary>
      /// Only host and port are set, through a nested object initializer on the default AdUri, so
      /// the 8080 port default is replaced; no request is sent until Login.
      /// </summary>
      public static Adapter Create(string host, int port)
      {
         return new Adapter() { m_uri = {Host = host, Port = port}};
      }

      /// <summary>
      /// Posts form-encoded credentials with a fixed user name to the token endpoint. A 400
      /// response surfacing as an HttpException that wraps a WebException maps to Unauthorized, and
      /// any other HttpException maps to BadRequest. On 200 the body must deserialize to a valid
      /// JsonAuth before its token is stored in m_uri; every endpoint URL built after that carries
      /// it.
      /// </summary>
      ReturnCode IDeviceDriver.Login(string password)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonAuth auth = new JsonAuth();
         // The password is percent-escaped so characters such as & or = cannot split the form
         // fields; null is sent as an empty password.
         string post = "grant_type=password&username=admin&password=" + Uri.EscapeDataString(password ?? string.Empty);
         string body = null;

         try
         {
            sc = _send_http_post(m_uri.Auth, post, ref body);
         }
         catch(HttpException ex)
         {
            // Only an HTTP response with status 400 counts as rejected credentials; a failure with
            // no response, or any other status, becomes BadRequest.
            if(ex.InnerException.GetType() == typeof(WebException) &&
               ((WebException)ex.InnerException).Response != null &&
               ((HttpWebResponse)((WebException)ex.InnerException).Response).StatusCode == HttpStatusCode.BadRequest)
               return ReturnCode.Unauthorized;
            return ReturnCode.BadRequest;
         }

         if(sc == HttpStatusCode.OK)
         {
            try
            {
               auth = JsonConvert.DeserializeObject<JsonAuth>(body);
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               return ReturnCode.BadRequest;
            }

            // A 200 that carries only error fields fails IsValid here and is reported as
            // BadRequest, not Unauthorized.
            if(auth.IsValid() == false)         return ReturnCode.BadRequest;
            m_uri.AccessToken = auth.access_token;
            System.Console.WriteLine("[Login] Access token received.");
            return ReturnCode.Ok;
         }

         // A non-200 status that arrives without an exception is treated as a bad request.
         return ReturnCode.BadRequest;
      }

      /// <summary>
      /// The access token stays in m_uri, so calls made after Logout still send it.
      /// </summary>
      bool IDeviceDriver.Logout()
      {
         // do nothing
         return true;
      }

      /// <summary>
      /// Fetches the whole device listing and filters it locally. An empty target directory, an
      /// empty name, a zero size or a DateTime.MinValue time each act as a wildcard, while FileType
      /// must always match. Returns null when target is null or the listing call gets a non-200
      /// status; otherwise it returns a possibly empty array.
      /// </summary>
      DeviceFile[] IDeviceDriver.FindFile(DeviceFile target, bool recursive)
      {
         DeviceFile[] allFiles = _player_file_list();
         if(allFiles == null || target == null)  return null;

         List<DeviceFile> files = new List<DeviceFile>();

         foreach(DeviceFile f in allFiles)
         {
            if(target.Directory.Length > 0)
            {
               if(target.Directory.Length > 0)
               {
                  // Recursive mode uses an ordinal prefix test, so a target directory /a matches
                  // files in /a and in /a/b. Non-recursive mode needs an exact string match.
                  if(recursive ? f.Directory.StartsWith(target.Directory, StringComparison.Ordinal) : target.Directory == f.Directory)
                  {
                  }
                  else
                     continue;
               }
            }
            if(target.Name.Length == 0 || ( target.Name.Length > 0 && target.Name == f.Name ))
            {
               if(target.FileType == f.FileType)
               {
                  if(target.Size == 0 || (target.Size > 0 && target.Size == f.Size))
                  {
                     // Workaround because of devices return is wrong.
                     if(target.ModifiedTime != DateTime.MinValue)
                     {
                        // Times are compared field by field in UTC down to the second, which
                        // ignores fractions. For example, 12:00:05.200 and 12:00:05.900 match, but
                        // 12:00:05 and 12:00:06 do not.
                        if(target.ModifiedTime > DateTime.MinValue)
                        {
                           if(target.ModifiedTime.ToUniversalTime().Year != f.ModifiedTime.ToUniversalTime().Year)
                              continue;

                           if(target.ModifiedTime.ToUniversalTime().Month != f.ModifiedTime.ToUniversalTime().Month)
                              continue;

                           if(target.ModifiedTime.ToUniversalTime().Day != f.ModifiedTime.ToUniversalTime().Day)
                              continue;

                           if(target.ModifiedTime.ToUniversalTime().Hour != f.ModifiedTime.ToUniversalTime().Hour)
                              continue;

                           if(target.ModifiedTime.ToUniversalTime().Minute != f.ModifiedTime.ToUniversalTime().Minute)
                              continue;

                           if(target.ModifiedTime.ToUniversalTime().Second != f.ModifiedTime.ToUniversalTime().Second)
                              continue;
                        }
                     }
                     files.Add(f);
                  }
               }
            }
         }

         return files.ToArray();
      }

      /// <summary>
      /// Runs in two phases. If target.Id is empty, it posts files/new with the mime type, UTC
      /// write time, escaped download path and size, and passes the returned id to
      /// target.setUpload. Then _upload_file sends the content; that step fails at once if
      /// target.Id is still empty. A target that already has an id skips creation and goes straight
      /// to the content upload.
      /// </summary>
      bool IDeviceDriver.Upload(string source, DeviceFile target, CheckAbortDelegate isAbort)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonFileResource file = new JsonFileResource();
         string body = null;
         FileInfo source_file = new FileInfo(source);

         // Create the file resource first if the id is empty.
         if(target.Id.Equals(string.Empty))
         {
            // UTC time with seven fractional digits and a literal Z; a write time 5.25 s past the
            // minute renders its seconds as 05.2500000Z.
            string modifyTime = source_file.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");
            // The file is placed under the same content prefix that _player_file_list requires and
            // strips, so it shows up again in FindFile under the target's relative path.
            string downloadPath = Path.Combine(g_ContentUriBase, target.RelativePath);
            string mimeType = string.Empty;
            // A name with no extension gives an empty extension.
            string ext = Path.GetExtension(target.Name).ToLower().TrimStart('.');
            // Extensions missing from the table leave mimeType empty, and the resource is still
            // created with an empty mimeType field.
            switch(ext)
            {
            case @"mpe":
            case @"mpeg":
            case @"mpg":
               mimeType = @"video/mpeg";
               break;
            case @"avi":
               mimeType = @"video/x-msvideo";
               break;
            case @"wmv":
               mimeType = @"video/x-ms-wmv";
               break;
            case @"divx":
               mimeType = @"video/x-divx";
               break;
            case @"mov":
               mimeType = @"video/quicktime";
               break;
            case @"mp4":
               mimeType = @"video/mp4";
               break;
            case @"jpg":
            case @"jpeg":
               mimeType = @"image/jpeg";
               break;
            case @"png":
               mimeType = @"image/png";
               break;
            case @"txt":
               mimeType = @"text/plain";
               break;
            case @"mp3":
               mimeType = @"audio/mpeg";
               break;
            case @"smi":
            case @"smil":
               mimeType = @"application/smil";
               break;

            }

            // Escaped after the join, so the path's slashes travel as %2F inside the form value.
            downloadPath = Uri.EscapeDataString(downloadPath);
            string post = @"etag=&mimeType=" + mimeType + @"&modifiedDate=" + modifyTime + @"&downloadPath=" + downloadPath + @"&fileSize=" + source_file.Length.ToString(CultureInfo.InvariantCulture);
            sc = _try_send_http_post(m_uri.FileNew, post, ref body);
            // A 200 without a body is treated as a failure because there is no id to continue
            // with.
            if(sc == HttpStatusCode.OK && body != null)
            {
               try
               {
                  file = JsonConvert.DeserializeObject<JsonFileResource>(body);
               }
               catch(JsonException ex)
               {
                  System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
                  return false;
               }

               if(file.IsValid() == false)
               {
                  return false;
               }

               target.setUpload(file.id);
            }
            else
               return false;
         }

         if(_upload_file(source, target, ref body, isAbort))
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Posts one delete per file and tries each up to g_Retry (3) times, stopping at the first
      /// 200. A file that keeps failing makes the result false but does not stop the deletes for
      /// the remaining files. An empty array returns true.
      /// </summary>
      bool IDeviceDriver.DeleteFiles(DeviceFile[] files)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         string post = string.Empty;
         string body = null;

         // Delete anyways
         bool flag = true;
         foreach ( DeviceFile delete_file in files )
         {
            bool file_flag = true;
            post = "id=" + delete_file.Id;
            for ( int i = 0; i < g_Retry; i++ )
            {
               sc = _try_send_http_post( m_uri.FileDel, post, ref body );
               if ( sc == HttpStatusCode.OK )
               {
                  file_flag = true;
                  break;
               }
               else
               {
                  file_flag = false;
                  System.Console.WriteLine( "Del Error: " + sc.ToString() + " body" + body );
               }
            }

            // Once flag is false it stays false; per-file results true, false, true give false.
            if ( flag ) flag = file_flag;
         }
         return flag;
      }

      bool IDeviceDriver.Reboot()
      {
         throw new NotImplementedException("x2200api::reboot()");
      }

      /// <summary>
      /// Returns an empty array rather than null.
      /// </summary>
      string[] IDeviceDriver.GetSettings()
      {
         return new string[0];
      }


      /// <summary>
      /// Enables auto start, then posts an app start with the SMIL address resolved against
      /// g_DefaultPlayUriBase, then switches the app to start mode. The auto-start result is
      /// ignored. If the start post fails, the switch is not sent and the method returns false.
      /// </summary>
      public bool Play(DeviceFile smil)
      {
         this._set_auto_start(true);

         if(!this._post_start(smil.ResolveBaseUri(new Uri(g_DefaultPlayUriBase)).ToString()))
            return false;
         if(!this._switch_start())
            return false;
         return true;
      }

      /// <summary>
      /// First reads the app-start entry with a GET and keeps its uri. It then posts the SMIL start
      /// and switches to start mode as Play does, and finally posts the saved uri as the start
      /// item. The auto-start setting is not touched. A non-200 or empty first response returns
      /// false before anything is posted.
      /// </summary>
      public bool PlayCustom(DeviceFile smil)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonAppModeSetting result = new JsonAppModeSetting();
         string body = null;
         string uri = null;

         // Reads the same endpoint that _post_start writes to, with the same timeout and retry
         // settings as the posts.
         sc = Http.TryGet(new Uri(this.m_uri.AppStart), string.Empty, m_HttpWebRequestTimeout, m_HttpWebRequestRetry, ref body);
         if(sc == HttpStatusCode.OK && body != null)
         {
            try
            {
               result = JsonConvert.DeserializeObject<JsonAppModeSetting>(body);
               if(!result.IsValid())
                  goto ERROR;

               uri = result.uri;

               if(!this._post_start(smil.ResolveBaseUri(new Uri(g_DefaultPlayUriBase)).ToString()))
                  goto ERROR;
               if(!this._switch_start())
                  goto ERROR;
               if(!this._post_start(uri))
                  goto ERROR;
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               goto ERROR;
            }
            return true;
         }

      ERROR:
         return false;
      }

      /// <summary>
      /// Built directly from host and port rather than from AdUri, so the URL has no version
      /// segment and no access token.
      /// </summary>
      Uri IDeviceDriver.UpnpDescriptionUri()
      {
         return new Uri(@"http://" + m_uri.Host + @":" + m_uri.Port.ToString(CultureInfo.InvariantCulture) + @"/upnphost/desc.xml");
      }


      /// <summary>
      /// Uses Http.Post; Login depends on failures arriving as HttpException so it can tell
      /// rejected credentials from other errors.
      /// </summary>
      private HttpStatusCode _send_http_post(string uri, string post, ref string response_body)
      {
         return Http.Post(new Uri(uri), post, this.m_HttpWebRequestTimeout, this.m_HttpWebRequestRetry, ref response_body);
      }

      /// <summary>
      /// Uses Http.TryPost; every caller of this variant decides only on the returned status and
      /// body.
      /// </summary>
      private HttpStatusCode _try_send_http_post(string uri, string post, ref string response_body)
      {
         return Http.TryPost(new Uri(uri), post, this.m_HttpWebRequestTimeout, this.m_HttpWebRequestRetry, ref response_body);
      }

      /// <summary>
      /// Sends the local file to the resource's files/{id} address as a multipart post. When
      /// TransferedSize is non-zero it adds a seek form field with that count. Success needs a
      /// response body that deserializes to a valid resource with completed set. A missing body, a
      /// JSON error, an invalid resource or an incomplete transfer all return false.
      /// </summary>
      private bool _upload_file(string source, DeviceFile target, ref string body, CheckAbortDelegate isAbort)
      {
         JsonFileResource file = new JsonFileResource();

         if(!target.Id.Equals(string.Empty))
         {
            if(target.TransferedSize == 0)
            {
               if(Http.UploadByMultipart(
                  new FileInfo(source),
                  new Uri(m_uri.FileUpload(target.Id)),
                  target.Name,
                  target.TransferedSize,
                  g_TimeoutRequest,
                  ref body,
                  isAbort))
                  goto SUCCESS;
               else
                  goto ERROR;
            }
            else
            {
               // A TransferedSize of 1048576 adds the form field seek=1048576, and the same count
               // is passed to UploadByMultipart.
               string[] extra_form = { @"seek", target.TransferedSize.ToString(CultureInfo.InvariantCulture) };
               if(Http.UploadByMultipart(
                  new FileInfo(source),
                  extra_form,
                  new Uri(m_uri.FileUpload(target.Id)),
                  target.Name,
                  target.TransferedSize,
                  g_TimeoutRequest,
                  ref body,
                  isAbort))
               {
                  goto SUCCESS;
               }
               else
                  goto ERROR;
            }

            // If body is null, control skips this block, reaches the shared ERROR/END labels and
            // returns false.
            SUCCESS:
            if(body != null)
            {
               try
               {
                  file = JsonConvert.DeserializeObject<JsonFileResource>(body);
               }
               catch(JsonException ex)
               {
                  System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
                  goto ERROR;
               }

               if(file.IsValid() == false)
               {
                  System.Console.WriteLine("Upload Error.");
                  goto END;
               }
               else if(!file.completed)
               {
                  System.Console.WriteLine("Upload Error: Not Completed");
                  goto END;
               }

               return true;
            }
         }
         else
            goto ERROR;

         ERROR:
         END:;

         return false;
      }

      /// <summary>
      /// Posts files/find with empty maxResults and pageToken, then converts each returned resource
      /// into a DeviceFile. Returns null only on a non-200 status. A missing body or a JSON error
      /// gives an empty array.
      /// </summary>
      private DeviceFile[] _player_file_list()
      {
         List<DeviceFile> files = new List<DeviceFile>();

         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonFileFind find = new JsonFileFind();
         string post = @"maxResults=&pageToken=";
         string body = null;

         sc = _try_send_http_post(m_uri.FileFind, post, ref body);
         if(sc != HttpStatusCode.OK)      return null;

         if(body != null)
         {
            try
            {
               find = JsonConvert.DeserializeObject<JsonFileFind>(body);
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               goto ERROR;
            }

            foreach(JsonFileResource f in find.items)
            {
               DateTime time;

               // Entries that fail IsValid or have an unparsable modifiedDate are skipped, so one
               // bad entry does not drop the whole list.
               if(!f.IsValid() || !DateTime.TryParse(f.modifiedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                  continue;

               // Add accorded downloadPath only.
               if(f.downloadPath.StartsWith(g_ContentUriBase, StringComparison.Ordinal))
               {
                  // The content prefix is replaced with a single slash before the directory is
                  // taken, so /user-data/a/b.mp4 gives the directory of /a/b.mp4 and the name
                  // b.mp4. The id and transferred size are kept so that Upload and DeleteFiles can
                  // address the file later.
                  files.Add(new DeviceFile(Path.GetDirectoryName(f.downloadPath.Replace(g_ContentUriBase, @"/")), Path.GetFileName(f.downloadPath), FileType.File, f.fileSize, f.transferredSize, time, f.id));
               }
            }
         }

      ERROR:
         return files.ToArray();
      }

      /// <summary>
      /// Posts a JSON settings document that sets disableAutoStart to the negation of enable, so
      /// enable true sends false. Success means a 200 whose body lists a disableAutoStart entry;
      /// its value is not compared.
      /// </summary>
      private bool _set_auto_start(bool enable)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonSettings settings = new JsonSettings();
         string post = @"{" +
                       @"""settings"":[" +
                       @"{""name"":""disableAutoStart"",""value"":" + (!enable).ToString().ToLowerInvariant() + @"}" +
                       @"]" +
                       @"}";
         string body = null;
      
         sc = _try_send_http_post(m_uri.SettingUpdate, post, ref body);
         if(sc == HttpStatusCode.OK && body != null)
         {
            try
            {
               settings = JsonConvert.DeserializeObject<JsonSettings>(body);
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               goto ERROR;
            }

            if(settings.Contain(@"disableAutoStart"))
               return true;
         }

         ERROR:
         return false;
      }

      /// <summary>
      /// Posts a start request for the player activity with a VIEW action, using the escaped play
      /// item as its uri field; a null item sends an empty uri. True only on a 200 whose body
      /// deserializes without an error field.
      /// </summary>
      private bool _post_start(string play_item)
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonAppModeSetting set = new JsonAppModeSetting();
         string post = @"packageName=com.zennolix.player" +
                       @"&className=com.zennolix.player.SmilActivity" +
                       @"&action=android.intent.action.VIEW" +
                       @"&uri=" + Uri.EscapeDataString(play_item ?? string.Empty) +
                       @"&type=";
         string body = null;

         sc = _try_send_http_post(m_uri.AppStart, post, ref body);
         if(sc == HttpStatusCode.OK && body != null)
         {
            try
            {
               set = JsonConvert.DeserializeObject<JsonAppModeSetting>(body);
               if(set.IsValid())
                  return true;
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               goto ERROR;
            }
         }

      ERROR:
         return false;
      }

      /// <summary>
      /// Posts mode=start with an empty ifModifiedSince. As with _post_start, only a 200 with a
      /// non-error JSON body counts as success.
      /// </summary>
      private bool _switch_start()
      {
         HttpStatusCode sc = HttpStatusCode.BadRequest;
         JsonAppModeSetting set = new JsonAppModeSetting();
         string post = @"mode=start" +
                       @"&ifModifiedSince=";
         string body = null;

         sc = _try_send_http_post(m_uri.SwitchApp, post, ref body);
         if(sc == HttpStatusCode.OK && body != null)
         {
            try
            {
               set = JsonConvert.DeserializeObject<JsonAppModeSetting>(body);
               if(set.IsValid())
                  return true;
            }
            catch(JsonException ex)
            {
               System.Console.WriteLine("Json Deserialization Error: " + ex.Message);
               goto ERROR;
            }
         }

      ERROR:
         return false;
      }

      /// <summary>
      /// Default timeout for the Http helpers, also passed directly to the multipart uploads.
      /// </summary>
      private const int g_TimeoutRequest = 5000;
      /// <summary>
      /// Attempts per file in DeleteFiles, and the retry count handed to the Http helpers.
      /// </summary>
      private const int g_Retry = 3;
      /// <summary>
      /// Device path prefix: listings keep only download paths that start with it, and uploads
      /// place files under it.
      /// </summary>
      private const string g_ContentUriBase = "/user-data/";
      /// <summary>
      /// Passed to DeviceFile.ResolveBaseUri to build the address the player is asked to open.
      /// </summary>
      private const string g_DefaultPlayUriBase = @"http://localhost:8080/v2/user-data/";

      /// <summary>
      /// Shared by every call; holds host, port and, after Login, the access token that endpoint
      /// URLs are built with.
      /// </summary>
      private AdUri m_uri = new AdUri();
      private int m_HttpWebRequestTimeout = g_TimeoutRequest;
      private int m_HttpWebRequestRetry = g_Retry;
   }


   /// <summary>
   /// Builds the endpoint URLs of the device's v2 API. Each property is recomputed on every access,
   /// so a token stored by Login appears in URLs built afterwards. Every endpoint except Auth ends
   /// with the access_token query.
   /// </summary>
   class AdUri
   {
      private string m_Host = string.Empty;
      private int m_Port = 8080;
      private string m_AccessToken = string.Empty;

      private string url { get { return @"http://" + m_Host + @":" + m_Port + @"/v2/" ; } }

      // Based on the spec, every request need ?access_token=(access_token) underneath.
      private string token { get { return @"?access_token=" + m_AccessToken ; } }

      public string Host
      {
         get { return m_Host; }
         set { m_Host = value; }
      }

      public int Port
      {
         get { return m_Port; }
         set { m_Port = value; }
      }

      public string AccessToken
      {
         get { return m_AccessToken; }
         set { m_AccessToken = value; }
      }

      // Authorization
      public string Auth
      { get { return url + @"oauth2/token"; } }

      // Files
      public string FileNew
      { get { return url + @"files/new" + token; } }

      public string FileInfo(string id)
      { return url + @"files/" + id + token; }

      /// <summary>
      /// Upload and resource info share the same files/{id} address; the id is inserted as given.
      /// </summary>
      public string FileUpload(string id)
      { return FileInfo(id); }

      public string FileFind
      { get { return url + @"files/find" + token; } }

      public string FileDel
      { get { return url + @"files/delete" + token; } }

      // Application
      public string AppStart
      { get { return url + @"app/start" + token; } }

      public string AppFallback
      { get { return url + @"app/fallback" + token; } }

      public string SwitchApp
      { get { return url + @"app/switch" + token; } }

      public string StopApp
      { get { return url + @"app/exec" + token; } }

      // Settings
      public string SettingUpdate
      { get { return url + @"app/settings/com.zennolix.console/update" + token; } }
   }

   /// <summary>
   /// Token endpoint response, filled field by field by Json.NET.
   /// </summary>
   class JsonAuth
   {
      public string access_token;
      public string token_type;
      public string expires_in;
      public string refresh_token;
      public string error;
      public string error_description;
      public string error_uri;

      /// <summary>
      /// Requires a non-empty access_token and token_type and a non-null expires_in; an empty
      /// expires_in still passes.
      /// </summary>
      public bool IsValid()
      {
         if(access_token == null || access_token == string.Empty || token_type == null || token_type == string.Empty || expires_in == null)
            return false;
         return true;
      }

      /// <summary>
      /// True if any of the three error fields is present, even when it is empty.
      /// </summary>
      public bool CheckErrorMsg()
      {
         if(error != null || error_description != null || error_uri != null)
            return true;
         return false;
      }
   }
   
   /// <summary>
   /// Resource record returned by files/new, by files/{id} after an upload, and for each item of
   /// files/find.
   /// </summary>
   class JsonFileResource
   {
      public string id;
      public string etag;
      public string mimeType;
      public string createdDate;
      public string modifiedDate;
      public string downloadPath;
      public long fileSize;
      public long transferredSize;
      public bool completed;
      public string error;

      /// <summary>
      /// A record is rejected if it has an error message, an empty id, modifiedDate or
      /// downloadPath, or a fileSize of zero, so a zero-byte file never counts as valid.
      /// </summary>
      public bool IsValid()
      {
         if(error != null)
         {
            System.Console.WriteLine("FileResource Error: " + error);
            return false;
         }

         if(id == null || id == string.Empty || modifiedDate == null || modifiedDate == string.Empty || downloadPath == null || downloadPath == string.Empty || fileSize == 0)
            return false;

         return true;
      }
   }

   class JsonAppModeSetting
   {
      public string packageName;
      public string className;
      public string action;
      public string uri;
      public string type;
      public string error;

      /// <summary>
      /// Only the error field is checked, so a response with every other field null is still
      /// accepted.
      /// </summary>
      public bool IsValid()
      {
         if(error != null)
         {
            System.Console.WriteLine("App Mode Setting Error: " + error);
            return false;
         }

         return true;
      }
   }

   class JsonSettingPair
   {
      public string value;
      public string name;
   }

   class JsonSettings
   {
      public List<JsonSettingPair> settings = new List<JsonSettingPair>();

      /// <summary>
      /// Tests only that a setting with the exact, case-sensitive name is present, not its value.
      /// </summary>
      public bool Contain(string key)
      {
         foreach(JsonSettingPair pair in settings)
         {
            if(pair.name.Equals(key))
               return true;
         }

         return false;
      }
   }
}
