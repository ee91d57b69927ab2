/*
 * Base page that keeps the signed-in user's cMyUserSession in session state and derives ID, rank
 * and nickname from it. When no one is signed in, these give -1 or an empty string. It also keeps
 * one random per-session token that action links carry as tk and that HasActionToken compares with
 * the request.
 */
namespace VELNORIA.Web.Mod
{
    // 页面基类：会话与身份, 与 mod_basic 相同
    using System.Web.UI;
    using VELNORIA.Utility;

    public class mod_page_basic : Page
    {
        protected const string KEY_CACHE_USERSESSION = "Cache:cMyUserSession:";

        public enum AccountRanks
        {
            Member = 2
        }

        public cMyUserSession UserData
        {
            get
            {
                // A value of another type in this slot makes the cast throw, which is treated as
                // not signed in.
                try { return (cMyUserSession)Session[KEY_CACHE_USERSESSION]; }
                catch { return null; }
            }
            set
            {
                if (value == null)
                    Session.Remove(KEY_CACHE_USERSESSION);
                else
                    Session[KEY_CACHE_USERSESSION] = value;
            }
        }

        public int AccountID
        {
            get { return UserData != null ? UserData.AccountID : -1; }
        }

        public bool HasLogin
        {
            get { return AccountID >= 0; }
        }

        public int AccountRank
        {
            get { return UserData != null ? UserData.AccountRank : -1; }
        }

        public string AccountNickName
        {
            get { return UserData != null ? UserData.NickName : ""; }
        }

        // 操作链接(删除、投票等)带上本会话的令牌 tk, 别站伪造的链接没有它
        public string ActionToken
        {
            get
            {
                // The token is created on first read and then reused, so every link rendered in
                // one session carries the same 32-hex-digit value.
                if (Session["ActionToken"] == null)
                    Session["ActionToken"] = System.Guid.NewGuid().ToString("N");
                return (string)Session["ActionToken"];
            }
        }

        public bool HasActionToken
        {
            get { return Request["tk"] == ActionToken; }
        }
    }
}
