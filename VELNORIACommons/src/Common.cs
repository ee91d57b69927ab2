/*
 * Manages station and group administrators, blacklists and membership, sends templated
 * notification mails, and looks up a station or group ID by its flag. The data methods take object
 * type 1 for stations and 2 for groups, build one T-SQL batch and run it through the inherited
 * ExecuteDataset. Any exception is turned into a cMyResult with HasError set and the exception
 * text in Message. Each mail method loads the template chosen by one Mail* constant, fills its
 * placeholders and hands the text and a cMyResult to Mailing.SendWebMail.
 */
using System;
using System.Data.SqlClient;

using VELNORIA.Utility;
namespace VELNORIA.Commons
{
	/// <summary>
	/// 管理员、黑名单及邮件发送等公用操作。
	/// </summary>
	public class Common:cMyDataOptBase 
	{		
		
		//发送邮件模板类型
		public const int  MailToAccountReg=1;//发送邮件给会员注册
		/// <summary>
		/// Together with MailToAccountReg, these values are passed to the Templates constructor to
		/// pick a mail body, and each Send*Mail method below uses exactly one of them.
		/// </summary>
		public const int  MailToPws=2;       //发送邮件忘记密码
		public const int  MailToStationRegSuccess=3;//漂流站注册成功
		public const int  MailToStationRegFail=4;//漂流站注册失败

		/// <summary>
		/// 默认的构造函数
		/// </summary>
		public Common():base()
		{
			
		}

		/// <summary>
		/// 新增或删除管理员
		/// </summary>
		/// <param name="objType">管理员区域类型：1-站，2-群。</param>
		/// <param name="objID">区域类型ID</param>
		/// <param name="accountid">账户ID</param>
		/// <param name="operation">0-删除，非0-新增。</param>
		/// <returns></returns>
		public cMyResult AppointMgr(int objType,int objID,int accountid,int operation)
		{
			// strSQL stays empty and is executed as is when operation is 0 and objType is neither
			// 1 nor 2. The insert branch is guarded by "if not exists", so appointing the same
			// account twice leaves one manage_admin row. For groups the delete is skipped when the
			// account is the group's c_account, so a creator cannot be removed this way.
			string  strSQL = "";				
			cMyResult myResult=new cMyResult();

			//增加管理员
			if(operation != 0)
				strSQL=" if not exists(select Maccount from manage_admin where mtype=" + objType.ToString() + " and Mobject=" + objID.ToString() + " and MAccount=" + accountid.ToString() +" )"
					   +" begin "
					   +" insert into manage_admin (MType,Mobject,Maccount) values ("+objType.ToString()+","+objID.ToString()+","+accountid.ToString()+") "
					   +" end ";
			else
				if(objType == 1)
					strSQL="delete manage_admin where mtype="+objType.ToString()+" and Mobject="+objID.ToString()+" and MAccount="+accountid.ToString();
				else if(objType == 2)
					//群的创建者不被删除
					strSQL=" if not exists(select * from group_info where gid=" + objID.ToString() + " and c_account=" + accountid.ToString() +") "
						  +" begin "
						  +"delete manage_admin where mtype="+objType.ToString()+" and Mobject="+objID.ToString()+" and MAccount="+accountid.ToString()
						  +" end ";

			try
			{
				// Whatever the batch does, the result reports success unless the call throws.
				ExecuteDataset(strSQL);
				myResult.ErrorCode= "提交成功。";
				myResult.HasError=false;
			}
			catch(Exception ex)
			{
				myResult.Message= ex.ToString();
				myResult.HasError=true;
			}

			return myResult;
		}

		/// <summary>
		/// 把用户列入黑名单
		/// </summary>
		/// <param name="objType">区域类型：1-站，2-群。</param>
		/// <param name="objID">类型ID</param>
		/// <param name="accountid">账户ID</param>
		/// <param name="operation">0-移除黑名单，非0-列入黑名单。</param>
		/// <returns></returns>
		public cMyResult PlaceonBlacklist(int objType,int objID,int accountid,int operation)
		{
			// With a non-zero operation and objType 1, objID 7 and accountid 42, the batch first
			// checks station_blacklist for sid 7 and account 42. Only when no such row exists does
			// it drop the admin row and the membership row, then record the ban with the current
			// time.
			string  strSQL = "";				
			cMyResult myResult=new cMyResult();

			// Operation 0 deletes only the blacklist row, so the membership and manager rows
			// removed on blacklisting are not restored.
			if(operation != 0)
			{
				if(objType == 1)
				{
				    //站黑名单
					strSQL=" if not exists(select accountid from station_blacklist where sid=" + objID.ToString() +" and accountid=" + accountid.ToString()+")";
					// The begin/end block makes all three statements depend on the "if not exists"
					// test, because a T-SQL IF without it governs only the next statement.
					strSQL+=" begin ";
					strSQL+="  delete manage_admin where mtype="+ objType.ToString()+" and Mobject=" + objID.ToString()+" and MAccount="+accountid.ToString();
				    strSQL+="  delete station_account where sid="+objID.ToString()+" and accountid="+accountid.ToString();
				    strSQL+="  insert station_blacklist (sid,accountid,joindt) values ("+objID.ToString()+","+accountid.ToString()+",getdate()) ";
					strSQL+=" end ";
				}
				else if(objType == 2)
				{
				    //组黑名单
				    strSQL=" if not exists(select accountid from group_blacklist where gid=" + objID.ToString() +" and accountid=" + accountid.ToString()+")";
					// This is the same guarded three-step sequence as for stations, but on the
					// group_account and group_blacklist tables keyed by gid.
					strSQL+=" begin ";
					strSQL+="  delete manage_admin where mtype="+ objType.ToString()+" and Mobject=" + objID.ToString()+" and MAccount="+accountid.ToString();
				    strSQL+="  delete group_account where gid="+objID.ToString()+" and accountid="+accountid.ToString();
				    strSQL+="  insert group_blacklist (gid,accountid,joindt) values ("+objID.ToString()+","+accountid.ToString()+",getdate()) ";
					strSQL+=" end ";
				}
			}
			else
				if(objType == 1)
					strSQL="delete station_blacklist where sid=" + objID.ToString() +" and accountid=" + accountid.ToString();
				else if(objType == 2)
					strSQL="delete group_blacklist where gid=" + objID.ToString() +" and accountid=" + accountid.ToString();

			try
			{
				ExecuteDataset(strSQL);
				myResult.ErrorCode= "提交成功。";
				myResult.HasError=false;
			}
			catch(Exception ex)
			{
				myResult.Message= ex.ToString();
				myResult.HasError=true;
			}

			return myResult;

		}


		//Add the account to manager
		public cMyResult AddManageAdmin(int MT,int MID,int Account)
		{
			// The manager row is added once, and for MT 1 or 2 the account also becomes a member
			// of that station or group. Any other MT adds only the manage_admin row.
			string  strSQL = "";				
			cMyResult myResult=new cMyResult();

			strSQL=" if not exists(select Maccount from manage_admin where MType=" + MT.ToString()
				+" and Mobject=" + MID.ToString() +" and MAccount=" + Account.ToString()+" )"
				+" begin "
				+" insert into manage_admin (MType,Mobject,Maccount) values ("
				+MT.ToString()+","+MID.ToString()+","+Account.ToString()
				+") "
				+" end ";

			//Add the account to station
			if(MT == 1)
			{
				// This insert sits after the end of the manager block, so it runs even when the
				// account was already a manager. Its own "where not exists" keeps station_account
				// free of duplicates. The values are given by position, so they follow the table's
				// column order.
				strSQL+="  insert into station_account select "+MID+","+Account+",getdate() ";
				strSQL+="  where not exists(select accountid from station_account where sid="+MID+" and accountid="+Account+")";
			}
			else if(MT == 2)//Add the account to group
			{
				strSQL+="  insert into group_account select "+MID+","+Account+",getdate() ";
				strSQL+="  where not exists(select accountid from group_account where gid="+MID+" and accountid="+Account+")";
			}

			try
			{
				ExecuteDataset(strSQL);
				myResult.ErrorCode= "提交成功。";
				myResult.HasError=false;
			}
			catch(Exception ex)
			{
				myResult.Message= ex.ToString();
				myResult.HasError=true;
			}

			return myResult;
		}

		/// <summary>
		/// 发送注册会员确认邮件
		/// </summary>
		/// <param name="email">帐户email</param>
		/// <param name="AccountName">暂时不用</param>
		/// <param name="ConfirmCode">确认码</param>
		/// <returns></returns>
		public cMyResult SendRegConfirmMail(string email,string AccountName,string ConfirmCode)
		{
			// AccountName is not used in the mail body.
			cMyResult myResult=new cMyResult();

			try
			{
								
				Templates Email=new Templates(Common.MailToAccountReg);
				string str="";
				// The email is URL-encoded but ConfirmCode is appended as given. The same URL
				// serves both as the href and as the visible link text.
				str="<a href='http://www.bookdrift.example/reg_activate.aspx?r="+System.Web.HttpUtility.UrlEncode(email)+"&c="+ConfirmCode+"' target=_blank>";
				str+="http://www.bookdrift.example/reg_activate.aspx?r="+System.Web.HttpUtility.UrlEncode(email)+"&c="+ConfirmCode;
				str+="</a>";
				Email.SetValue("<{$address}>",str);
				Email.SetValue("<{$question}>","support@bookdrift.example");
				
				Mailing MyMail=new Mailing();
                // myResult is passed to SendWebMail and returned as is, so its state comes from
                // that call unless an exception is thrown.
                MyMail.SendWebMail(email,"图书漂流网：会员激活邮件。",Email.GetText(),myResult); 				
								
				return myResult;
			}
			catch(Exception ex)
			{
				// Message is built as an HTML fragment holding the exception message and a request
				// to forward it to support.
				myResult.HasError=true;
				myResult.Message="<br>发送邮件出错：<br><br>"+ex.Message+"<br><br>";
				myResult.Message+="烦请将以上信息发送至 support@bookdrift.example，以便我们尽快解决问题．谢谢！<br><br>";
				return myResult;
			}
		}

		/// <summary>
		/// 发送新密码
		/// </summary>
		/// <param name="email">帐户email</param>
		/// <param name="newpwd">新密码</param>
		/// <returns></returns>
		public cMyResult SendPwdMail(string email,string newpwd)
		{
		    	
			cMyResult myResult=new cMyResult();
			
			try
			{
				// Only the new password is filled in, and unlike the other mail methods the single
				// return follows the try/catch.
				Templates Email=new Templates(Common.MailToPws);
				Email.SetValue("<{$newpwd}>",newpwd);
				
				Mailing MyMail=new Mailing();
				MyMail.SendWebMail(email,"图书漂流网：忘记密码。",Email.GetText(),myResult);
			}
			catch(Exception ex)
			{
				myResult.HasError=true;
				myResult.Message="<br>发送邮件出错：<br><br>"+ex.Message+"<br><br>";
				myResult.Message+="烦请将以上信息发送至 support@bookdrift.example，以便我们尽快解决问题．谢谢！<br><br>";
			}			
			return myResult;
		}

		/// <summary>
		/// 发送漂流站帐户已开通的邮件
		/// </summary>
		/// <param name="email">帐户email</param>
		/// <param name="stationpwd">漂流站密码</param>
		/// <returns></returns>
		public cMyResult SendStationRegSuccessMail(string email,string stationpwd)
		{

			cMyResult myResult=new cMyResult();
			
			try
			{
				
				
				Templates Email=new Templates(Common.MailToStationRegSuccess);
				// The recipient's email address is used as the login name shown in the mail.
				Email.SetValue("<{$loginname}>",email);
				Email.SetValue("<{$stationpwd}>",stationpwd);
				
				Mailing MyMail=new Mailing();
				MyMail.SendWebMail(email,"漂流站申请通过审核！",Email.GetText(),myResult);
				
				return myResult;
			
			
			}
			catch(Exception ex)
			{
				myResult.HasError=true;
				myResult.Message="<br>发送邮件出错：<br><br>"+ex.Message+"<br><br>";
				myResult.Message+="烦请将以上信息发送至 support@bookdrift.example，以便我们尽快解决问题．谢谢！<br><br>";
				return myResult;
			}
		}

		/// <summary>
		/// 漂流站注册申请未通过审核发送的邮件
		/// </summary>
		/// <param name="email">帐户email</param>
		/// <returns></returns>
		public cMyResult SendStationRegFailMail(string email)
		{
			cMyResult myResult=new cMyResult();
			
			try
			{
				
				
				// The rejection template is sent with no placeholders filled.
				Templates Email=new Templates(Common.MailToStationRegFail);
				
				Mailing MyMail=new Mailing();
				MyMail.SendWebMail(email,"漂流站申请未能通过审核！",Email.GetText(),myResult);
				
				return myResult;
			}
			catch(Exception ex)
			{
				myResult.HasError=true;
				myResult.Message="<br>发送邮件出错：<br><br>"+ex.Message+"<br><br>";
				myResult.Message+="烦请将以上信息发送至 support@bookdrift.example，以便我们尽快解决问题．谢谢！<br><br>";
				return myResult;
			}
		}
		/// <summary>
		/// 搜索漂流站或群的ID
		/// </summary>
		/// <param name="objType">1-漂流站，其它-群</param>
		/// <param name="MyFlag"></param>
		/// <returns></returns>
		public int SearchID(string objType,string MyFlag)
		{
			string  strSQL = "";		
			
			// objType is compared as a string, so any value other than "1", including null,
			// searches Group_Info. Single quotes in MyFlag are doubled to keep it inside the SQL
			// string literal, and a null MyFlag throws on Replace.
			if(objType == "1")
				strSQL="select RegID from Station_Info where MyFlag='" + MyFlag.Replace("'","''") +"'";
			else
				strSQL="select GID from Group_Info where MyFlag='" + MyFlag.Replace("'","''") +"'";
	
			int Reg_ID=ExecuteScalar(strSQL,0);
			return Reg_ID;

		}
}
}
