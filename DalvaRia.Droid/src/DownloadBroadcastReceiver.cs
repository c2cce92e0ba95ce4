/*
 * Waits for the DownloadManager completion broadcast of a single download, identified by the id
 * given to its constructor. On a match it queries that download's row. An empty local URI means
 * failure and a toast; otherwise a non-cancelable dialog offers to install through
 * AutoUpdate.InstallApk. The receiver unregisters itself after handling its own id and stays
 * registered while other ids complete.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using System;
using System.Text;

namespace DalvaRia.Droid
{
    public class DownloadBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Id returned by DownloadManager.Enqueue; broadcasts carrying any other id are ignored.
        /// </summary>
        private long downloadId;
       
        public DownloadBroadcastReceiver(long downloadId)
        {
            this.downloadId = downloadId;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == DownloadManager.ActionDownloadComplete)
            {
                // The broadcast's download id is read with -1 as the default when the extra is
                // missing.
                var downloadManager = (DownloadManager)context.GetSystemService(Context.DownloadService);
                //通过intent对象获取 广播的downloadId
                var longExtra = intent.GetLongExtra(DownloadManager.ExtraDownloadId, -1);
                //跟请求id比较
                if (longExtra == downloadId)
                {
                    //近一步确认是否已经下载成功
                    var query = new DownloadManager.Query();
                    //通过id过滤条件，注意：数据类型是long[]
                    query.SetFilterById(longExtra);
                    //查询
                    Android.Database.ICursor download = null;
                    try
                    {
                        download = downloadManager.InvokeQuery(query);
                        // The query filters by one id, so only the first row is read; with no row
                        // nothing is shown and the receiver still unregisters below.
                        if (download.MoveToFirst())
                        {
                            //获取下载文件路径
                            var localUri = download.GetString(download.GetColumnIndex(DownloadManager.ColumnLocalUri));
                            // An empty local URI means no file was stored. The receiver
                            // unregisters here because the return skips the unregister at the end,
                            // while finally still closes the cursor.
                            if (string.IsNullOrEmpty(localUri))
                            {
                                //说明未下载成功，提示用户下载失败
                                Toast.MakeText(context, "下载失败", ToastLength.Short).Show();
                                context.UnregisterReceiver(this);
                                return;
                            }
                            
                            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(context);
                            builder.SetTitle("软件更新");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                            builder.SetCancelable(false);
                            builder.SetMessage("更新包下载完成,点击确定将自动安装,如安装失败,请先卸载当前程序.");
                            builder.SetNegativeButton("确定", (a, e) =>
                            {
                                // Builds a new AutoUpdate from the receiving context cast with as,
                                // so installing needs that context to be an Activity.
                                AutoUpdate update = new AutoUpdate(context as Activity);
                                update.InstallApk();
                            });
                            builder.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(context, ex.Message, ToastLength.Long).Show();
                    }
                    finally
                    {
                        // The cursor is closed on every path, including the early return and an
                        // exception.
                        if (download != null)
                        {
                            download.Close();
                        }
                    }
                    // Unregisters even when the query throws, after the error is shown above.
                    context.UnregisterReceiver(this);
                }
            }
        }

    }
}
