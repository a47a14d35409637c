// Stand-in for Syncfusion's licensing (Syncfusion.Licensing): a key is registered, but no licence
// server can be reached here, so no key is ever valid. The first SfImageEditor placed on a page in
// the process raises UnlicensedNotice once with the notice text; the phone prints it.
using System;
using System.Threading;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static string _key;
        static int _noticeShown;

        public static event Action<string> UnlicensedNotice;

        public static void RegisterLicense(string key) => _key = key;

        public static bool IsLicensed => false;

        public static string NoticeText => string.IsNullOrEmpty(_key)
            ? "Syncfusion license: no license key is registered. This application uses unlicensed Syncfusion controls."
            : "Syncfusion license: the registered license key is not valid. This application uses unlicensed Syncfusion controls.";

        internal static void ShowNoticeOnce()
        {
            if (!IsLicensed && Interlocked.Exchange(ref _noticeShown, 1) == 0)
                UnlicensedNotice?.Invoke(NoticeText);
        }
    }
}
