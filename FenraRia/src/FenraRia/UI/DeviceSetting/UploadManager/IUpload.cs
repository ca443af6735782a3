namespace FenraRia.UI.DeviceSetting.UploadManager
{
    public interface IUpload
    {
        void SetBelong(Manager mgr);//set belong
        bool Start();//setup the object
        void Cpoy();//doing the action
        void Retry();//retry
        void Cancel();//cancel with result
        /// <summary>
        /// The progress is a plain int, and the interface sets no range for it.
        /// </summary>
        void UpdateProgress(int progress);//update progress
        void UpdateMessage(string msg);//update message
    }
}
