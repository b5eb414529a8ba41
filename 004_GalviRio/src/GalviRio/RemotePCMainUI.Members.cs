namespace GalviRio
{
    public partial class RemotePCMainUI
    {
        /// <summary>
        /// The call that a web request is made for; WEBAPI handles its errors by it.
        /// </summary>
        public enum SubscribeBy { Deafult, SendErrorReport, AttendedAccess, TwoFAGoogleAuthenticator, HostConfigure, MoveOperation, Login, GroupAPI, VideoChat, SMDIDDeletion, SMDIDCreation, DeleteHost, Comments }

        public delegate void NOArgDelegate();
    }
}
