/*
 * Shows the list of online users. The first request reads whether to show IP prefixes and IP
 * locations, builds the ordering drop-down, and counts users refreshed within the configured
 * timeout. It then binds every row of the onlineuser table to the repeater, newest first. Choosing
 * another order rebuilds the query with a matching ORDER BY and rebinds. GetUserLink, ShowIPSource
 * and GetUserStatus format single row values and read the flags and timeoutminute that Page_Load
 * keeps in ViewState, so they give the same results on postbacks.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VELNORIA.Utility;
using VELNORIA.Commons;
using VELNORIA.Web.Mod;
namespace VELNORIA.Web
{
	public class useronline : VELNORIA.Web.Mod.mod_page_basic
	{
		#region 变量声明
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblStatinfo;
		protected System.Web.UI.WebControls.DropDownList ddlOrdertype;
		protected System.Web.UI.WebControls.Repeater dlUseronline;
		protected VELNORIA.Web.Mod.mod_header header;
		#region 内部私有类
		/// <summary>
		/// Code/Text pair bound to ddlOrdertype as each item's value and display text.
		/// </summary>
		public class ManageItem
		{
			private string mCode;
			private string mText;
			public ManageItem(string code,string text)
			{
				this.mCode=code;
				this.mText=text;
			}
			public string Code
			{
				get{return mCode;}
				set{mCode=value;}
			}
			public string Text
			{
				get{return mText;}
				set{mText=value;}
			}
		}
		#endregion
		/// <summary>
		/// Reads false whenever ViewState holds nothing for the key, for example before Page_Load
		/// has set it.
		/// </summary>
		public bool boolshowipaddress{get{return this.ViewState["boolshowipaddress"]!=null && (bool)this.ViewState["boolshowipaddress"];}set{this.ViewState["boolshowipaddress"]=value;}}
		public bool boolshowiplocation{get{return this.ViewState["boolshowiplocation"]!=null && (bool)this.ViewState["boolshowiplocation"];}set{this.ViewState["boolshowiplocation"]=value;}}
		#endregion 变量声明
	
		private int timeoutminute
		{
			get{return cMyString.ToInt(this.ViewState["timeoutminute"],5);}
			set{this.ViewState["timeoutminute"]=value;}
		}
		private string iplocationdatfile
		{
			get{return cMyString.NotNullStr(this.ViewState["iplocationdatfile"],"");}
			set{this.ViewState["iplocationdatfile"]=value;}
		}
		public string IPSourceTitle
		{
			get{return cMyString.NotNullStr(this.ViewState["IPSourceTitle"],"");}
			set{this.ViewState["IPSourceTitle"]=value;}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex="0";
				if (AccountID<1) 
					Response.Redirect("eventpage.aspx?code=43"); 
				string ShowOnlineMans=cMyConf.ReadSetting("showonlineipaddress","false");
				boolshowipaddress=ShowOnlineMans=="true"?true:false;
				string ShowPostipLocation=cMyConf.ReadSetting("showonlineiplocation","false");
				boolshowiplocation=ShowPostipLocation=="true"?true:false;
				if (boolshowiplocation==true)
				{
					string appPath=Server.MapPath(Request.ApplicationPath);
					iplocationdatfile=cMyConf.ReadSetting("iplocationdatfilepath","");
					// The configured path is relative to the application root, with slashes turned
					// into backslashes, e.g. data/ip.dat becomes <root>\data\ip.dat. If that file
					// is missing, location display is turned off.
					string iplocationFile=appPath+ "\\"+iplocationdatfile.Replace("/","\\") ;
					if (!System.IO.File.Exists(iplocationFile))
						boolshowiplocation=false;
				}
				// IPSourceTitle holds header cells that match the cells ShowIPSource emits, in the
				// same order: IP first, then location.
				IPSourceTitle="";
				if (boolshowipaddress)
					IPSourceTitle="<th valign=top>Login IP</th>";
				if (boolshowiplocation)
					IPSourceTitle+="<th valign=top>属地</th>";
				Account account=new Account();
				DataSet myDataset=new DataSet();
				cMyResult myresult=new cMyResult();
				string mysql;
				int icount=-1;
				System.Collections.ArrayList myArrOrder=new System.Collections.ArrayList();
				myArrOrder.Add(new ManageItem("1","用户名称"));
				myArrOrder.Add(new ManageItem("2","访问内容"));
				myArrOrder.Add(new ManageItem("3","访问时间"));
				myArrOrder.Add(new ManageItem("4","Login IP"));
				this.ddlOrdertype.DataSource=myArrOrder; 
				this.ddlOrdertype.DataTextField="Text";
				this.ddlOrdertype.DataValueField="Code"; 
				this.ddlOrdertype.DataBind();
				// Index 2 is the 访问时间 item, the refreshtime-descending order that the initial
				// query below also uses.
				this.ddlOrdertype.Items[2].Selected=true;
				string ss=cMyConf.ReadSetting("timeout_minute_online","5");
				// int.Parse throws on a non-numeric setting, and values below 1 are raised to 1.
				timeoutminute=int.Parse(ss);
				timeoutminute=timeoutminute<1?1:timeoutminute;

				VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"在线列表");
				//进行列表绑定	
				DataView DV;
				// Only the count is limited to the timeout window. The list below binds every row,
				// and GetUserStatus marks each one as online or not.
				mysql=" select count(*) from "+cMyConf.TNamePrefix+"_onlineuser where datediff(mi,refreshtime,getdate())<="+timeoutminute;
				icount=account.MyExecuteScalar(mysql);
				this.lblStatinfo.Text="<span class=text-2>"+timeoutminute+"分钟内在线的用户总计有</span><span class=text-3>"+icount+"</span><span class=text-2>人</span>";


				mysql=" select * from "+ cMyConf.TNamePrefix+ "_onlineuser order by refreshtime desc";
				myDataset=account.MyExecuteDataset(mysql);
				DV=myDataset.Tables[0].DefaultView;
				this.dlUseronline.DataSource=DV;
				this.dlUseronline.DataBind();

			}
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
            this.ddlOrdertype.SelectedIndexChanged += new System.EventHandler(this.ddlOrdertype_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
        }
		private void ddlOrdertype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Account account=new Account();
			DataSet myDataset=new DataSet();
			cMyResult myresult=new cMyResult();
			string mysql=" select * from "+ cMyConf.TNamePrefix+ "_onlineuser";
				// The branch is chosen by the item's display text, so these literals must match
				// the ManageItem texts built in Page_Load.
				if (this.ddlOrdertype.SelectedItem.Text=="用户名称")
					mysql+=" order by visitorname";					
				else if (this.ddlOrdertype.SelectedItem.Text=="访问内容")
					mysql+=" order by lastpage+convert(varchar(23),refreshtime,21) desc";					
				else if (this.ddlOrdertype.SelectedItem.Text=="访问时间")
					mysql+=" order by refreshtime desc";					
				else if (this.ddlOrdertype.SelectedItem.Text=="Login IP")
					mysql+=" order by loginip+convert(varchar(23),refreshtime,21) desc";					

			myDataset=account.MyExecuteDataset(mysql);
			DataView DV=myDataset.Tables[0].DefaultView;
			this.dlUseronline.DataSource=DV;
			this.dlUseronline.DataBind();
			VELNORIA.Web.Mod.mod_web_utils.refreshonlinedata(Session.SessionID,"在线列表");
		}
		#region 功能函数

		public string GetUserLink(object visitoruid,object visitorname)
		{
			string str="";
			// Ids below 1 are shown as plain names; other ids link to getmsglist.aspx with the id.
			int uid=int.Parse(visitoruid.ToString());
			if (uid<1) 
				str=visitorname.ToString();
			else
				str="<a href='getmsglist.aspx?uid="+uid+"'>"+visitorname.ToString()+"</a>";
			return(str);
		}
		private string ShowIPForepart(object ip)
		{
			string ptn  = @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";  //IP的模式
			System.Text.RegularExpressions.Regex cPtn = new System.Text.RegularExpressions.Regex(ptn); 
			bool isValid = cPtn.IsMatch(ip.ToString());  //IP字符串有效性检验
			string str="";
			if (!isValid)
				str="无效ip格式";
			else 
			{
				string[] ss=ip.ToString().Split(new char[1]{'.'});
				str=ss[0]+"."+ss[1]+"."+ss[2]+".*";
			}
			return(str);
		}

		private string ShowLocation(object ip)
		{
			string ptn  = @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";  //IP的模式
			System.Text.RegularExpressions.Regex cPtn = new System.Text.RegularExpressions.Regex(ptn); 
			bool isValid = cPtn.IsMatch(ip.ToString());  //IP字符串有效性检验
			string locstr="";
			if (isValid)
			{
				string hefrom=Server.MapPath(iplocationdatfile);
				string heip=ip.ToString();
				locstr=IPLocation.IPLocation.IPLocate(hefrom,heip);
			}
			else 
				locstr="无效ip格式";
			
			// The location text is shortened by cMyString.Forepart with a limit of 10.
			return cMyString.Forepart(locstr,10,false,true);
		}
		public string ShowIPSource(object ip)
		{
			string str="";
			if (boolshowipaddress)
				str="<td valign=top>"+ShowIPForepart(ip)+"</td>";
			if (boolshowiplocation)
				str+="<td valign=top>"+ShowLocation(ip)+"</td>";
			return(str);
		}
		public string  GetUserStatus(object refreshtime)
		{
			string reftime=refreshtime.ToString();
			DateTime dt=cMyString.ToDateTime(refreshtime.ToString(),DateTime.Now);
			TimeSpan TS=DateTime.Now.Subtract(dt);
			// Within timeoutminute*60 seconds (300 for the default of 5), the status shows seconds
			// ago with one decimal; otherwise it shows minutes ago with two decimals.
			if (TS.TotalSeconds<=timeoutminute*60)
				reftime="<span class=text-online>在线（"+string.Format("{0:F1}",TS.TotalSeconds)+"秒前）</span>";
			else
				reftime="<span class=text-outline>"+string.Format("{0:F2}",TS.TotalMinutes)+ "分钟前在线</span>";
			return(reftime);
		}
		#endregion
	}
}
