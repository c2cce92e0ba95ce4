/*
 * Keeps the app current by comparing its running version with a package in the app's external
 * Downloads folder and with the version a server reports, then downloading and installing a newer
 * APK. CheckVersion runs off the main thread and posts its dialogs back to it. Choosing update
 * either installs the package already on disk or queues a DownloadManager download, whose
 * completion receiver later calls InstallApk. InstallApk first checks that the package carries
 * this app's name and signatures. On Android O and later it may detour through the unknown-sources
 * settings screen, whose result MainActivity hands back to InstallApk(false). All members share
 * one Activity, used for package queries, file paths, dialogs and intents.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Widget;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DalvaRia.Droid
{
    public partial class AutoUpdate
    {
        /// <summary>
        /// Activity that every method uses for PackageManager lookups, the external files
        /// directory, dialogs, toasts and starting intents; it is set once in the constructor and
        /// never replaced.
        /// </summary>
        private Activity _context;

        public AutoUpdate(Activity context)
        {
            _context = context;
        }

        /// <summary>
        /// 获取程序版本
        /// </summary>
        /// <returns></returns>
        public decimal GetVersionName()
        {
            // Flag 0 asks for no extra package details, since only the version name is needed.
            string versionName = _context.PackageManager.GetPackageInfo(_context.PackageName, 0).VersionName;
            // The version name must be a plain decimal such as "1.2"; a name like "1.2.3" makes
            // Convert.ToDecimal throw FormatException, which propagates out of CheckVersion.
            return Convert.ToDecimal(versionName, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 获取更新包版本
        /// </summary>
        /// <returns></returns>
        public decimal GetPackageVersion()
        {
            // Stays "0" when no package is on disk or the archive cannot be parsed, so the method
            // returns 0, which never exceeds a running version.
            string version = "0";
            string downloadPath = _context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            // Same fixed path that DownloadUpdateFile writes to and InstallApk reads, e.g. the
            // app's external Download directory plus "<package name>.apk".
            downloadPath = Path.Combine(downloadPath, _context.PackageName + ".apk");
            if (File.Exists(downloadPath))
            {
                // Reads the archive's manifest without installing it; null when the file is not a
                // readable APK, leaving the version at "0".
                PackageInfo package = _context.PackageManager.GetPackageArchiveInfo(downloadPath, PackageInfoFlags.Activities);
                if (package != null)
                {
                    version = package.VersionName;
                }
            }
            return Convert.ToDecimal(version, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        public void CheckVersion()
        {
            decimal nowVersion = GetVersionName();
            decimal packageVersion = GetPackageVersion();
            // A package on disk newer than the running app is offered for install without asking
            // the server; the server is queried when none exists or it is not newer. Decimal
            // comparison, so "1.10" equals "1.1" and is lower than "1.2".
            if (nowVersion < packageVersion)
            {
                // CheckVersion is started on a thread-pool thread, and an AlertDialog must be
                // built and shown on the UI thread, hence the marshal.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(_context);
                    builder.SetTitle("软件更新");
                    // Not cancelable: the dialog closes only through one of its two buttons.
                    builder.SetCancelable(false);
                    builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                    builder.SetMessage("检测到新版本,是否更新?");
                    builder.SetNeutralButton("更新", (a, e) => {
                        // Installs the package already on disk; no download happens on this path.
                        InstallApk();
                    });
                    builder.SetNegativeButton("取消", (a, e) => { });
                    builder.Show();
                });
            }
            else
            {
                // GetApk's JSON result is read for its "version" and "url" keys; a null result
                // leaves the version empty and no prompt is shown.
                var jsonValue = GetApk();
                string version = jsonValue == null ? "" : jsonValue["version"].ToString();
                // ToString on a JSON string keeps its quotes, so they are stripped along with
                // every "v": "\"v1.3\"" becomes "1.3", which is then compared as a decimal.
                version = version.Replace("\"", "").Replace("v", "");
                if (version != "" && nowVersion < Convert.ToDecimal(version, CultureInfo.InvariantCulture))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(_context);
                        builder.SetTitle("软件更新");
                        builder.SetCancelable(false);
                        builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                        builder.SetMessage("检测到新版本,是否更新?");
                        builder.SetNeutralButton("更新", (a, e) => {
                            // The url is read only when the user accepts, with its quotes stripped
                            // the same way as the version's.
                            string downloadUrl = jsonValue["url"].ToString().Replace("\"", "");
                            DownloadUpdateFile(downloadUrl);
                            // DownloadUpdateFile returns once the request is queued; installation
                            // waits for DownloadBroadcastReceiver to see the download complete.
                            Toast.MakeText(_context, "更新安装包已在后台运行", ToastLength.Long).Show();
                        });
                        builder.SetNegativeButton("取消", (a, e) => { });
                        builder.Show();
                    });
                }
            }
        }

        // 下载APK文件
        public void DownloadUpdateFile(string apkAddress)
        {
            // Any failure while preparing or queuing the download is shown as a toast with the
            // exception message and not rethrown.
            try
            {
                // Saved as PackageName + ".apk", the name InstallApk and GetPackageVersion read.
                string fileName = _context.PackageName + ".apk";
                DownloadManager.Request request = new DownloadManager.Request(Android.Net.Uri.Parse(apkAddress));
                //apk存储路径
                string directoryPath = "";
                bool isExternalStorage = true;

                // With external storage mounted the package goes to the app-specific external
                // Downloads directory; otherwise to a Download folder under the personal folder.
                if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted))
                {
                    //存储路径
                    directoryPath = Android.OS.Environment.DirectoryDownloads;
                    //判断是否存在路径
                    string tmpPath = _context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                    if (!Directory.Exists(tmpPath))
                    {
                        Directory.CreateDirectory(tmpPath);
                    }
                    tmpPath = Path.Combine(tmpPath, fileName);
                    // An earlier package at the target path is deleted before queuing, so the
                    // finished download is the file found under that fixed name.
                    if (File.Exists(tmpPath))
                    {
                        File.Delete(tmpPath);
                    }
                }
                else
                {
                    isExternalStorage = false;
                    directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Download/";
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                }

                if (!isExternalStorage)
                {
                    string destUriPath = Path.Combine("file://" + directoryPath, _context.PackageName + ".apk");
                    request.SetDestinationUri(Android.Net.Uri.Parse(destUriPath));
                }
                else
                {
                    // Resolves to the same directory that GetPackageVersion and InstallApk read.
                    request.SetDestinationInExternalFilesDir(_context, directoryPath, fileName);
                }

                //移动网络情况下是否允许漫游
                request.SetAllowedOverRoaming(false);
                //在通知栏中显示，默认就是显示的
                request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                //指定下载文件类型
                request.SetMimeType("application/vnd.android.package-archive");
                request.SetTitle(fileName);
                request.SetDescription("安装更新");
                request.SetVisibleInDownloadsUi(true);
                request.AllowScanningByMediaScanner();

                
                var downloadManager = (DownloadManager)_context.GetSystemService(Context.DownloadService);
                //将下载请求加入下载队列
                var downloadId = downloadManager.Enqueue(request);
                //注册广播接收者，监听下载状态
                var filter = new IntentFilter(DownloadManager.ActionDownloadComplete);
                // Each call registers its own receiver bound to this download id; the receiver
                // unregisters itself once that id completes, and completions of other downloads
                // pass it by.
                var receiver = new DownloadBroadcastReceiver(downloadId);
                _context.RegisterReceiver(receiver, filter);
            }
            catch (Exception ex)
            {
                Toast.MakeText(_context, ex.Message, ToastLength.Long).Show();
            }
        }

        // 安装APK文件
        public void InstallApk(bool bNeedPermission = true)
        {
            // Reads only the app-specific external Downloads path.
            var apkPath = new Java.IO.File(_context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads), _context.PackageName + ".apk");
            // Refuses to launch the installer unless the file exists and matches this app's
            // package name and signatures.
            if (!IsSignedLikeInstalledApp(apkPath.AbsolutePath))
            {
                Toast.MakeText(_context, "更新包校验失败,无法安装.", ToastLength.Long).Show();
                return;
            }
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                Android.Net.Uri apkUri = Android.Support.V4.Content.FileProvider.GetUriForFile(_context, _context.PackageName + ".provider", apkPath);
                Intent install = new Intent("android.intent.action.INSTALL_PACKAGE");
                // Lets the installer read the content URI.
                install.AddFlags(ActivityFlags.GrantReadUriPermission);
                install.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // From Android O installing needs this app's per-app unknown-sources
                    // permission.
                    if (!_context.PackageManager.CanRequestPackageInstalls())
                    { //没有安装未知来源应用的权限
                        // bNeedPermission is true on the first attempt;
                        // MainActivity.OnActivityResult retries with false, so a second refusal
                        // shows a toast instead of reopening the settings screen.
                        if (bNeedPermission)
                        {
                            startInstallPermissionSettingActivity(_context);
                        }
                        else
                        {
                            Toast.MakeText(_context, "权限获取失败,无法自动安装,请手动安装.", ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        _context.StartActivity(install);
                    }
                }
                else
                {
                    _context.StartActivity(install);
                }
            }
            else
            {
                Android.Net.Uri apkUri = Android.Net.Uri.FromFile(apkPath);
                Intent install = new Intent("android.intent.action.INSTALL_PACKAGE");
                // Before Android N a plain file URI is passed, with NewTask set on the intent.
                install.SetFlags(ActivityFlags.NewTask);
                install.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                _context.StartActivity(install);
            }
        }

        //校验更新包的包名和签名与当前程序一致
        private bool IsSignedLikeInstalledApp(string apkFile)
        {
            // Returns true only when the archive exists, names this app's package, and carries as
            // many signatures as the installed app, each found among the installed ones; e.g.
            // installed {A} with archive {A} passes, archive {B} or {A, B} fails.
            if (!File.Exists(apkFile))
            {
                return false;
            }
            PackageInfo archive = _context.PackageManager.GetPackageArchiveInfo(apkFile, PackageInfoFlags.Signatures);
            if (archive == null || archive.PackageName != _context.PackageName || archive.Signatures == null || archive.Signatures.Count == 0)
            {
                return false;
            }
            PackageInfo installed = _context.PackageManager.GetPackageInfo(_context.PackageName, PackageInfoFlags.Signatures);
            if (installed == null || installed.Signatures == null || installed.Signatures.Count != archive.Signatures.Count)
            {
                return false;
            }
            // Signatures are compared by their character-string form, collected into a set for
            // lookup.
            var installedSignatures = new HashSet<string>();
            foreach (Signature signature in installed.Signatures)
            {
                installedSignatures.Add(signature.ToCharsString());
            }
            foreach (Signature signature in archive.Signatures)
            {
                if (!installedSignatures.Contains(signature.ToCharsString()))
                {
                    return false;
                }
            }
            return true;
        }

        //申请未知来源权限
        private void startInstallPermissionSettingActivity(Activity activity)
        {
            // Opens the unknown-sources settings page for this package only.
            Intent intentInstall = new Intent(Android.Provider.Settings.ActionManageUnknownAppSources, Android.Net.Uri.Parse("package:" + activity.PackageName));
            // Request code 1 is the one MainActivity.OnActivityResult checks, together with
            // Result.Ok, before retrying InstallApk(false).
            activity.StartActivityForResult(intentInstall, 1);
        }
    }
}
