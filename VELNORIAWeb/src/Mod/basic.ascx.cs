/*
 * Shared base for the site's user controls. It builds absolute URL prefixes from the current
 * request and exposes the signed-in user's fields from a single session entry. UserData reads the
 * cMyUserSession stored under KEY_CACHE_USERSESSION. Most account properties read UserData again
 * on every call and fall back to -1 or a fixed string when no session object exists, so they can
 * be read before login. HasAccessRight puts an admin shortcut in front of a comma-separated right
 * list, and the SendMail helpers choose a sender address before handing off to Mailing.
 */
namespace VELNORIA.Web.Mod
{
    // 公共变量与函数
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web.Security;
    using VELNORIA.Utility;
    using VELNORIA.Commons;

    public class mod_basic : UserControl
    {
        private const string UNHANDLED_EXCEPTION = "Unhandled Exception:";
        // 公共变量
        protected const string KEY_CACHE_USERSESSION = "Cache:cMyUserSession:";
        /// <summary>
        /// Cached site root. While it is null or empty, PathPrefix rebuilds it from the current
        /// request on every read, so a value assigned through the setter takes precedence over the
        /// derived one.
        /// </summary>
        private string basePathPrefix;
        public string PathPrefix
        {
            get
            {
                if (this.basePathPrefix == null
                    || this.basePathPrefix == "")
                {
                    try
                    {
                        // Authority carries the host and any non-default port, and ApplicationPath
                        // is "/" at the site root or "/app" for a virtual directory. Example: host
                        // "site:8080" at the root gives "site:8080/".
                        string hosturl = this.Context.Request.Url.Authority + this.Context.Request.ApplicationPath;
                        // The scheme comes from configuration, not from the incoming request, so a
                        // page served over plain HTTP still gets https links when EnableSsl is
                        // set.
                        if (VELNORIA.Utility.cMyConf.EnableSsl)
                            this.basePathPrefix = "https://" + hosturl;
                        else
                            this.basePathPrefix = "http://" + hosturl;
                    }
                    catch
                    { }
                }
                this.basePathPrefix = this.basePathPrefix.TrimEnd('/');
                return this.basePathPrefix;
            }
            set { this.basePathPrefix = value; }
        }

        public string ImagesPath{get{return PathPrefix+"/Images";}}

        public VELNORIA.Utility.cMyUserSession UserData
        {
            get
            {
                // A missing key gives null. A stored object of another type makes the cast throw,
                // which is also turned into null, so callers treat both cases as not logged in.
                try { return (cMyUserSession)Session[KEY_CACHE_USERSESSION]; }
                catch { return null; }
            }
            set
            {
                // Assigning null removes the entry rather than storing null, so clearing the user
                // leaves no key behind.
                if (value == null)
                    Session.Remove(KEY_CACHE_USERSESSION);
                else
                    Session[KEY_CACHE_USERSESSION] = value;
            }
        }

        public int AccountID
        {
            get
            {
                if (UserData != null) 
                    return UserData.AccountID;
                else
                    return -1;
            }
        }

        public bool HasLogin
        {
            get
            {
                // Any non-negative id counts as logged in, including 0. The -1 fallback from
                // AccountID is what marks the anonymous case.
                if (AccountID < 0)
                    return false;
                return true;
            }
        }

        public int ParentID
        {
            get
            {
                if (UserData != null)
                    return UserData.GetIntValue("Parent_ID", -1);
                else
                    return -1;
            }
        }

        public string ParentCompany
        {
            get
            {
                if (UserData != null)
                    return UserData.GetStringValue("Parent_Company", "总部");
                else
                    return "";
            }
        }

        public int EmployeeID
        {
            get
            {
                return -1;
            }
        }

        public string AccountEmail
        {
            get
            {
                if (UserData != null)
                    return UserData.Account;
                else
                    return "";
            }
        }

        public string AccountTel
        {
            get
            {
                string fieldvalue = "";
                if (UserData != null)
                    fieldvalue = UserData.GetStringValue("Company_Tel","");
                return fieldvalue;
            }
        }

        public int AccountType
        {
            get
            {
                if (UserData != null)
                    return UserData.AccountType;
                else
                    return -1;
            }
        }

        public int AccountRank
        {
            get
            {
                if (UserData != null)
                    return UserData.AccountRank;
                else
                    return -1;
            }
        }

        public string AccountTypeName
        {
            get
            {
                if (UserData != null)
                    return UserData.GetStringValue("Account_Type_Name","");
                return "非注册会员";
            }
        }

        public int AccountGrade
        {
            get
            {
                if (UserData != null)
                    return UserData.GetIntValue("Account_Grade", -1);
                return -1;
            }
        }

        public string AccountGradeName
        {
            get
            {
                // AccountGrade is -1 without a session, so anonymous visitors fall through to the
                // last name, as does any grade other than 0 or 1.
                if (AccountGrade == 0)
                    return "普通会员";
                else if (AccountGrade == 1)
                    return "VIP会员";
                return "非会员";
            }
        }

        public bool IsPersonalMember
        {
            get
            {
                return true;
            }
        }
        public string AccountName
        {
            get
            {
                if (UserData != null)
                    return UserData.Account;
                else
                    return "";
            }
        }
        public string AccountRealName
        {
            get
            {
                if (UserData != null)
                    return UserData.RealName;
                else
                    return "";
            }
        }
        public string AccountNickName
        {
            get
            {
                if (UserData != null)
                    return UserData.NickName;
                else
                    return "";
            }
        }
        public string Company
        {
            get
            {
                if (UserData != null)
                    return UserData.GetStringValue("Company","");
                else
                    return "";
            }
        }
        public string LoginName
        {
            get
            {
                if (UserData != null)
                    return UserData.GetStringValue("Login_Name", "");
                else
                    return "";
            }
        }

        // 管理员登录(AdminUser_Opts.Login)时会话里记下的 Is_SysAdmin
        public bool IsAdmin
        {
            get
            {
                return UserData != null && cMyString.ToBoolean(UserData.GetValue("Is_SysAdmin"));
            }
        }

        // 检查权限
        public bool HasAccessRight(string rightCode)
        {
            if (UserData == null)
                return false;
            // Administrators pass every check without their right list being consulted.
            if (IsAdmin) return true;
            string accessRights = UserData.GetStringValue("Right_CodeStr", "");
            // Wrapping both the list and the code in commas makes the match whole-token. For the
            // list "A1,B12" the text becomes ",A1,B12,", so "B12" matches but "B1" does not, and
            // the first and last entries match like the middle ones.
            accessRights = "," + accessRights + ",";
            if (accessRights.IndexOf("," + rightCode + ",") >= 0)
                return true;
            return false;
        }

        // 发送邮件
        public void SendMail(string fromEmail, string toEmail, string subject, string content, VELNORIA.Utility.cMyResult retValue)
        {
            // A new Mailing instance is made for each call, and the caller's retValue object is
            // handed straight to SendWebMail.
            VELNORIA.Commons.Mailing m = new VELNORIA.Commons.Mailing();
            m.SendWebMail(fromEmail, toEmail, subject, content, retValue);
        }
        public void SendMailByCurrentUser(string toEmail, string subject, string content, VELNORIA.Utility.cMyResult retValue)
        {

            string fromEmail = "";
            if (UserData != null)
                fromEmail = UserData.GetStringValue("Employee_Email","");
            // With no session or no Employee_Email, nothing is sent and retValue is not passed
            // anywhere.
            if(fromEmail != "")
                this.SendMail(fromEmail, toEmail, subject, content, retValue);
        }
        public void SendMailByJNet(string toEmail, string subject, string content, VELNORIA.Utility.cMyResult retValue)
        {
            // The configured webmaster address is the sender regardless of who is logged in.
            this.SendMail(VELNORIA.Utility.cMyConf.WebmasterEmail, toEmail, subject, content, retValue);
        }
    }
}
