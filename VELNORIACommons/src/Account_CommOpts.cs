/*
 * Handles account login, registration through a stored procedure, password and IP/MAC restriction
 * changes, and profile reads and saves. Login looks up a reg_info row by RegName with
 * GetAccountInfo, checks its Status, compares the stored PWS exactly, then builds a cMyUserSession
 * and records the login time and IP. Register reads core fields from a row made by NewAccountRow,
 * calls procUserReg, and turns its return code into a cMyResult. The class inherits cMyDataOptBase
 * and calls its helpers directly, keeping no state of its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
    /// <summary>
    /// Every public operation returns a cMyResult, a DataSet, a DataRow, an int or a bool. Error
    /// details are carried in HasError, ErrorCode and Message.
    /// </summary>
    public class Account_CommOpts : cMyDataOptBase
    {
        public Account_CommOpts()
        {
        }

        #region  账户登录，切换账户

        public cMyResult Login(int allowType, string account, string login, string password, string loginIP, string sMAC)
        {
            cMyResult result = new cMyResult();
            return result;         
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="account">这里用的是email</param>
        /// <param name="login">昵称</param>
        /// <param name="password"></param>
        /// <param name="loginIP"></param>
        /// <param name="sMAC"></param>
        /// <returns></returns>
        public cMyResult Login(string account, string login, string password, string loginIP, string sMAC)
        {

            // The account argument is matched against reg_info.RegName. A null DataSet and an
            // empty result both lead to the NotExistAccount error.
            DataSet DS = GetAccountInfo(account);
            cMyResult result = new cMyResult();

            if (DS == null || DS.Tables[0].Rows.Count == 0)
            {
                result.HasError = true;
                result.ErrorCode = "Account.NotExistAccount";
                result.Message = "会员不存在或密码错误";
                return result;
            }

            int userID = cMyString.ToInt(DS.Tables[0].Rows[0]["RegID"], -1);
            // A Status value that cannot be read becomes 0 and so counts as pending. Status 2
            // means locked, anything below 1 is awaiting activation, and every other value may log
            // in.
            int status = cMyString.ToInt(DS.Tables[0].Rows[0]["Status"], 0);

            if (status == 2)
            {
                result.HasError = true;
                result.ErrorCode = "Account.Locked";
                result.Message = "该帐户已被禁用．";
                return result;
            }
            if (status < 1)
            {
                result.HasError = true;
                result.ErrorCode = "Account.Approving";
                result.Message = "会员申请中,等待激活.";
                return result;
            }
            string pwd = cMyString.NotNullStr(DS.Tables[0].Rows[0]["PWS"], "");
            {
                // The comparison is exact and case-sensitive against the stored PWS text, and a
                // null password throws. The ErrorCode differs from the missing-account case, but
                // the message wording is nearly the same.
                if (!password.Equals(pwd))
                {
                    result.HasError = true;
                    result.ErrorCode = "Account.InvalidatePassword";
                    result.Message = "会员不存在或密码错误！";
                    return result;
                }
                else
                {
                    cMyUserSession session = new cMyUserSession();
                    session.Account = account;
                    session.AccountID = userID;
                    // RealName and NickName are both filled from reg_info.MyFlag. City_ID and
                    // R_Type fall back to -1 when missing.
                    session.RealName = cMyString.NotNullStr(DS.Tables[0].Rows[0]["MyFlag"],"");
                    session.NickName = cMyString.NotNullStr(DS.Tables[0].Rows[0]["MyFlag"],"");
                    session.AccountCity = cMyString.ToInt(DS.Tables[0].Rows[0]["City_ID"],-1);
                    session.AccountType = cMyString.ToInt(DS.Tables[0].Rows[0]["R_Type"],-1);
                    session.PutValue("Company_Email", DS.Tables[0].Rows[0]["RegName"]);

                    // The last-login time and IP are written only after the password matches, so
                    // failed attempts leave Reg_Info unchanged.
                    ExecuteNonQuery("update Reg_Info set Last_Login_DT=getdate(),Login_IP=" + QuotedToDBStr(loginIP)
                        + " where RegID=" + userID);

                    result.HasError = false;
                    result.ReturnObject = session;
                    return result;
                }
            }
        }
        /// <summary>
        ///  获得一个新行
        /// </summary>
        /// <returns></returns>
        public DataRow NewAccountRow()
        {
            // Returns an empty row with the Reg_info schema. Callers fill RegName, PWS, MyFlag,
            // R_Type, ConfirmCode, PWSQuestion, PWSAnswer, City_ID and Status, which Register then
            // reads.
            return NewTableRow("Reg_info");
        }

        public cMyResult Register(DataRow drAccount ,string Sex,DateTime Birthday,string Introduction,string contactman,
            string pid,string tel,string zip,string address)
        {
                       
            // Directions are set by index below, so @Reg_ID must stay at index 17 and RETURN_VALUE
            // at index 18. Adding a parameter before them would attach the output and return
            // directions to the wrong entries.
            SqlParameter[] paras = new SqlParameter[19]
                {
                    new SqlParameter("@RegName", drAccount["RegName"]),
                    new SqlParameter("@PWS", drAccount["PWS"]),
                    new SqlParameter("@myflag", drAccount["MyFlag"]),
                    new SqlParameter("@Sex", Sex),
                    new SqlParameter("@Birthday", Birthday),
                    new SqlParameter("@R_Type", drAccount["R_Type"]),
                    new SqlParameter("@Introduction", Introduction),
                    new SqlParameter("@ConfirmCode", drAccount["ConfirmCode"]),
                    new SqlParameter("@PWSQuestion", drAccount["PWSQuestion"]),
                    
                    new SqlParameter("@PWSAnswer", drAccount["PWSAnswer"]),
                    new SqlParameter("@contactman", contactman),
                    new SqlParameter("@pid", pid),
                    new SqlParameter("@tel", tel),
                    new SqlParameter("@zip", zip),
                    new SqlParameter("@address", address),

                    new SqlParameter("@City_ID", drAccount["City_ID"]),
                    new SqlParameter("@Status", drAccount["Status"]),

                    new SqlParameter("@Reg_ID", -1),                    
                    new SqlParameter("RETURN_VALUE", SqlDbType.Int)
                };
            // @Reg_ID goes in as -1 and comes back holding the new registration ID when the
            // procedure succeeds.
            paras[17].Direction = ParameterDirection.Output;
            paras[18].Direction = ParameterDirection.ReturnValue;

            ExecuteNonQuery("procUserReg", paras);
            // Int16.Parse throws if the return value is null or outside -32768..32767.
            int iRate = Int16.Parse(paras[18].Value.ToString());

            cMyResult result = new cMyResult();

            switch (iRate)
            {
                // Code 0 stores the new ID under "Reg_ID" in the result values. Code -1 means the
                // email is already registered, -100 is a forum-creation error, and any other code
                // is reported as unknown.
                case 0:
                    result.HasError = false;
                    result.Message = "新增会员成功";
                    result.PutValue("Reg_ID",paras[17].Value);
                    break;
                case -1:
                    result.HasError = true;
                    result.ErrorCode = "Employee.ExistEmployee";
                    result.Message = "已有用户使用该Email登记,请重新选择。";
                    break;
                case -100:
                    result.HasError = true;
                    result.Message = "创建论坛错误";
                    break;
                default:
                    result.HasError = true;
                    result.ErrorCode = "Common.Unknow.Error";
                    result.Message = "未知错误";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 退出员工账户
        /// </summary>
        /// <param name="empID"></param>
        /// <returns></returns>
        public bool Logout(int empID)
        {
            return false;
        }
        #endregion
        #region  密码和安全

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="empID">传入 -1 操作主账户密码，传入有效 empID 操作员工账户密码</param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public cMyResult ChangePassword(
            int accountID, 
            int empID, 
            bool isVerifyOldPassword, 
            string oldPassword, 
            string newPassword)
        {
            string strSQL;
            // A negative empID selects the main account password in Account_Info.Account_Password.
            // Otherwise the employee password in Account_Emp.Login_Password is used. Neither is
            // the reg_info.PWS column that Login compares.
            if (empID < 0)
                strSQL = "SELECT Account_Password FROM Account_Info where Account_ID=" + accountID.ToString();
            else
                strSQL = "SELECT Login_Password FROM Account_Emp where Emp_ID=" + empID.ToString();
            
            string oldTruePwd = ExecuteScalar(strSQL, "");

            cMyResult result = new cMyResult();
            // An empty stored password is treated the same as a missing record, and the method
            // returns before any update.
            if (oldTruePwd == "")
            {
                result.HasError = true;
                result.ErrorCode = "Employee.NotExistdsEmployee";
                result.Message = "员工账号不存在";
                return result;
            }
            else if (isVerifyOldPassword && !oldPassword.Equals(oldTruePwd))
            {
                result.HasError = true;
                result.ErrorCode = "Employee.IncorrectPassword";
                result.Message = "密码不正确";
                return result;
            }
            else
            {
                if (empID < 0)
                    strSQL = "UPDATE Account_Info SET Account_Password=" + QuotedToDBStr(newPassword) + " WHERE Account_ID=" + accountID.ToString();
                else
                    strSQL = "UPDATE Account_Emp SET Login_Password=" + QuotedToDBStr(newPassword) + " WHERE Emp_ID=" + empID.ToString();
                // Success means at least one row was updated.
                int iRate = ExecuteNonQuery(strSQL);
                if (iRate > 0)
                {
                    result.HasError = false;
                    result.Message = "修改密码成功";
                }
                else
                {
                    result.HasError = true;
                    result.Message = "修改密码失败";
                }
                return result;
            }
        }

        /// <summary>
        /// 更改账户安全选项
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="empID">传入 -1 操作主账户密码，传入有效 empID 操作员工账户密码</param>
        /// <param name="isIP">传入 整数0 或整数1，表示是否开启IP限制</param>
        /// <param name="IPs">传入数百个IP组成的以“，”分割的字符串，如果是空表示不限制IP</param>
        /// <param name="isMAC">传入1/0,表示是否开启MAC限制</param>
        /// <param name="MAC">传入数百个MAC组成的以“，”分割的字符串，如果是空表示不限制MAC</param>
        /// <returns></returns>
        public cMyResult ChangeAccountSafe(int accountID, int empID, int isIP, string IPs, int isMAC, string MAC)
        {
            string strSQL;
            // isIP and isMAC are already ints, so Convert.ToInt32 leaves them unchanged, and
            // values other than 0 or 1 are stored as given. Empty IP or MAC lists are written as
            // quoted empty strings.
            if (empID < 0)
                strSQL = "UPDATE Account_Info SET Is_IP_Limit=" + Convert.ToInt32(isIP) + ",Limit_IPs=" + QuotedToDBStr(IPs) + ",Is_MAC_Limit=" + Convert.ToInt32(isMAC) + ",Limit_MAC=" + QuotedToDBStr(MAC) + " WHERE Account_ID=" + accountID.ToString();
            else
                strSQL = "UPDATE Account_Emp SET Is_IP_Limit=" + Convert.ToInt32(isIP) + ",Limit_IPs=" + QuotedToDBStr(IPs) + ",Is_MAC_Limit=" + Convert.ToInt32(isMAC) + ",Limit_MAC=" + QuotedToDBStr(MAC) + " WHERE Emp_ID=" + empID.ToString();
            // Reports success when one or more rows change. A non-existent account or employee ID
            // therefore returns the failure message.
            int iRate = ExecuteNonQuery(strSQL);
            cMyResult result = new cMyResult();
            if (iRate > 0)
            {
                result.HasError = false;
                result.Message = "安全设置成功";
            }
            else
            {
                result.HasError = true;
                result.Message = "安全设置失败";
            }
            return result;
        }
        #endregion

        #region 账户信息
        /// <summary>
        /// Supplies the base SELECT over reg_info, and GetAccountInfo appends its WHERE clause to
        /// it.
        /// </summary>
        private string GetAccountInfoSelectSQL()
        {
            StringBuilder sqlStr = new StringBuilder();
            sqlStr.Append("select * from reg_info");
            return sqlStr.ToString();
        }
        /// <summary>
        /// 根据reg_name获得账户信息
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public DataSet GetAccountInfo(string account)
        {
            // Matches RegName exactly, which Login relies on to find the row it checks.
            string strSQL = GetAccountInfoSelectSQL();
            strSQL = strSQL + " where reg_info.RegName=" + QuotedToDBStr(account) ;
            return ExecuteDataset(strSQL);
        }
        /// <summary>
        /// 获取用户所有的详细资料
        /// </summary>
        /// <param name="accountID"></param>
        /// <returns></returns>
        public DataSet GetUserDetail(int accountID)
        {
            // Returns every Account_Info column for one RegID, and an empty table if there is
            // none.
            string strSQL = "select * from account_info";
            strSQL = strSQL + " where account_info.RegID=" + accountID.ToString();
            return ExecuteDataset(strSQL);
        }
        
        /// <summary>
        /// 保存字段
        /// </summary>
        /// <param name="RegID"></param>
        /// <param name="NickName"></param>
        /// <param name="Homepage"></param>
        /// <param name="Introduction"></param>
        /// <returns></returns>
        public cMyResult SaveAccountInfo(int RegID,string RegName, string NickName,  string Homepage, string Introduction, string pwsquestion, string pwsanswer, int Accept_mail)
        {
            string strSQL;
            // Sends two UPDATE statements as one batch: one for Reg_info and one for Account_info.
            // NickName is written to both Reg_info.myflag and Account_info.NickName, and Login
            // reads myflag into the session names.
            strSQL = " update Reg_info set pwsquestion=" + QuotedToDBStr(pwsquestion.ToString()) + ",pwsanswer=" + QuotedToDBStr(pwsanswer.ToString()) + ",myflag=" + QuotedToDBStr(NickName) + ",RegName=" + QuotedToDBStr(RegName) + " where RegID=" + RegID.ToString();
            strSQL += "  update Account_info set NickName=" + QuotedToDBStr(NickName) + ",";
            strSQL += "Homepage=" + QuotedToDBStr(Homepage) + ",Introduction=" + QuotedToDBStr(Introduction) + ",";
            strSQL += "Accept_mail=" + Accept_mail.ToString() + " where RegID=" + RegID.ToString();
            
            cMyResult result = new cMyResult();
            // Both statements share this one count check. A null pwsquestion or pwsanswer throws
            // before the query is built.
            int iRate = cMyDataOptBase.ExecuteNonQuery(strSQL);
            if (iRate > 0)
            {
                result.HasError = false;
                result.Message = "更新成功";
            }
            else
            {
                result.HasError = true;
                result.Message = "更新失败";
            }
            return result;
        }

        public int CheckRegInfo(string RegName, string pwsanswer)
        {
            string strSQL;
            // Both sides are trimmed before comparing the answer. The method returns the matching
            // RegID, or the 0 default when no row matches.
            strSQL = "select RegID from reg_info where RegName=" + QuotedToDBStr(RegName) + " and ltrim(rtrim(pwsanswer))=" + QuotedToDBStr(pwsanswer.Trim());
            int iRate = cMyDataOptBase.ExecuteScalar(strSQL, 0);
            return iRate;
        }

        public cMyResult ChangePassword(int accountID, string newpwd)
        {
            string strSQL;
            // Writes reg_info.PWS, the column Login compares, without checking the old password.
            // The value is escaped with ToDBStr and wrapped in single quotes by hand.
            strSQL = "update reg_info set PWS='"+VELNORIA.Utility.cMyString.ToDBStr(newpwd)+"' where regID=" + accountID.ToString();
            int iRate = cMyDataOptBase.ExecuteNonQuery(strSQL);
            cMyResult result = new cMyResult();
            // Success means a reg_info row with that regID existed and was updated.
            if (iRate > 0)
            {
                result.HasError = false;
                result.Message = "成功";
            }
            else
            {
                result.HasError = true;
                result.Message = "失败";
            }
            return result;
        }
        #endregion
    }
}
