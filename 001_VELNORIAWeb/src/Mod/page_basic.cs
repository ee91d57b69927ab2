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
            Find_Initial = 2
        }

        public cMyUserSession UserData
        {
            get
            {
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
    }
}
