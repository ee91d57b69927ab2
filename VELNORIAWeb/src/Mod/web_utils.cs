/*
 * Static helpers for pages. The online-user queries run parameterized SQL on the prefixed
 * _onlineuser table through RunSql, which opens and disposes a connection for each call. The other
 * helpers shorten text, make thumbnails and convert dates and weekday names without using the
 * database.
 */
namespace VELNORIA.Web.Mod
{
    // 公用函数
    using System;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using VELNORIA.Utility;

    public class mod_web_utils
    {
        private mod_web_utils()
        {
        }

        // 以参数执行 SQL, values 依次为 @p0, @p1 ...
        private static object RunSql(string sql, bool scalar, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(cMyConf.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Values bind by position, values[0] to @p0, so each caller must list its
                // arguments in placeholder order.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 刷新在线用户表中本会话的所在页面与刷新时间
        /// </summary>
        public static void refreshonlinedata(string sessionid, string pagename)
        {
            // Only an existing row for the session is changed; if there is none, nothing is
            // inserted.
            RunSql("update " + cMyConf.TNamePrefix + "_onlineuser set lastpage=@p0,refreshtime=getdate() where sessionid=@p1", false, pagename, sessionid);
        }

        /// <summary>
        /// 用户登录后刷新在线用户表, 并记下用户id与昵称
        /// </summary>
        public static void refreshonlinedata(string sessionid, int accountid, string nickname, string pagename)
        {
            RunSql("update " + cMyConf.TNamePrefix + "_onlineuser set visitoruid=@p0,visitorname=@p1,lastpage=@p2,refreshtime=getdate() where sessionid=@p3", false, accountid, nickname, pagename, sessionid);
        }

        /// <summary>
        /// 最近 minutes 分钟内在线的人数
        /// </summary>
        public static int getonlineusercnt(int minutes)
        {
            // datediff(mi) counts minute boundaries crossed. A row refreshed at 10:00:01 and
            // checked at 10:05:59 gives 5, so it counts for minutes = 5 though almost six minutes
            // have passed.
            return cMyString.ToInt(RunSql("select count(*) from " + cMyConf.TNamePrefix + "_onlineuser where datediff(mi,refreshtime,getdate())<=@p0", true, minutes), 0);
        }

        /// <summary>
        /// 成员 userid 最近 minutes 分钟内是否在线
        /// </summary>
        public static bool checkonline(int userid, int minutes)
        {
            // A user with several sessions counts as online if any one of their rows is recent
            // enough.
            return cMyString.ToInt(RunSql("select count(*) from " + cMyConf.TNamePrefix + "_onlineuser where visitoruid=@p0 and datediff(mi,refreshtime,getdate())<=@p1", true, userid, minutes), 0) > 0;
        }

        /// <summary>
        /// 将文中的网址与邮件地址转为链接
        /// </summary>
        public static string url_enable(string text)
        {
            return VELNORIA.Web.response.Url_Rewrite(text);
        }

        /// <summary>
        /// 取左边 len 个字符, 过长时以...结尾
        /// </summary>
        public static string getmsgleftstr(string text, int len)
        {
            // The result can be three characters longer than len: with len 3, abcdef gives abc...,
            // while abc comes back whole. A null text throws.
            if (text.Length <= len) return text;
            return text.Substring(0, len) + "...";
        }

        /// <summary>
        /// 生成缩略图. mode: "W" 指定宽, 高按比例; "Cut" 指定宽高裁剪(不变形)
        /// </summary>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
        {
            using (Image original = Image.FromFile(originalImagePath))
            {
                int x = 0, y = 0, ow = original.Width, oh = original.Height;
                // W keeps the ratio: 800x600 at width 200 gets height 600*200/800 = 150. Any mode
                // other than W or Cut stretches the whole image to width x height.
                if (mode == "W")
                    height = original.Height * width / original.Width;
                else if (mode == "Cut")
                {
                    // Cut takes the largest centered source area with the target ratio. For
                    // 800x600 into 100x100, 1.33 > 1, so ow = 600*100/100 = 600 and x =
                    // (800-600)/2 = 100, dropping 100 pixels on each side.
                    if ((double)ow / oh > (double)width / height)
                    {
                        ow = original.Height * width / height;
                        x = (original.Width - ow) / 2;
                    }
                    else
                    {
                        oh = original.Width * height / width;
                        y = (original.Height - oh) / 2;
                    }
                }
                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.Clear(Color.White);
                    g.DrawImage(original, new Rectangle(0, 0, width, height), new Rectangle(x, y, ow, oh), GraphicsUnit.Pixel);
                    bitmap.Save(thumbnailPath, original.RawFormat);
                }
            }
        }

        /// <summary>
        /// 本月最后一天是几号
        /// </summary>
        public static int GetLastdayOfMonth()
        {
            return DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
        }

        /// <summary>
        /// 星期名转为数字: Monday=1 ... Sunday=7
        /// </summary>
        public static int GetDayOfWeek(string dayofweek)
        {
            int day = (int)Enum.Parse(typeof(DayOfWeek), dayofweek, true);
            // Names match DayOfWeek case-insensitively, where Sunday is 0, hence the mapping to 7;
            // an unknown name throws ArgumentException.
            return day == 0 ? 7 : day;
        }

        /// <summary>
        /// "1".."7" 转为 星期一..星期日
        /// </summary>
        public static string GetWeekdayInCN(string day)
        {
            // int.Parse(day) - 1 indexes the seven weekday characters, so 1 gives 星期一 and 7 gives
            // 星期日; values outside 1 to 7 throw.
            return "星期" + "一二三四五六日".Substring(int.Parse(day) - 1, 1);
        }

        /// <summary>
        /// 许可用户数. 代码中没有许可方案: 任何注册码都返回0 (免费版)
        /// </summary>
        public static int getlicusernumber(string registrationcode, string websitetitle)
        {
            return 0;
        }
    }
}
