/*
 * Records a member's vote on a bill. Page_Load validates billid and mindid from the query string
 * and requires member rank and a bill row whose status is 0. For mindid 0 or 1 it replaces any
 * earlier vote by this user with a new one and redirects to billdetail.aspx. For mindid 2 it
 * instead shows a bill excerpt and any earlier comment, and txtReg_Click later stores the vote
 * with its comment, using billid and accountidCopy kept in ViewState.
 */
using System;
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
	public class vote : VELNORIA.Web.Mod.mod_page_basic
	{
		#region 控件变量
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.Label lblBill;
		protected System.Web.UI.WebControls.TextBox txtContent;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvContent;
		protected System.Web.UI.WebControls.Button txtReg;
		protected VELNORIA.Web.Mod.mod_header header;
		#endregion

		public int billid
		{
			get{return cMyString.ToInt(this.ViewState["billid"],-1);}
			set{this.ViewState["billid"]=value;}
		}
		public int mindid
		{
			get{return cMyString.ToInt(this.ViewState["mindid"],-1);}
			set{this.ViewState["mindid"]=value;}
		}
		public int accountidCopy
		{
			get{return cMyString.ToInt(this.ViewState["accountidCopy"],-1);}
			set{this.ViewState["accountidCopy"]=value;}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				header.selindex="7";
				billid=cMyString.ToInt(Request["billid"],-1);
				mindid=cMyString.ToInt(Request["mindid"],-1);
				// mindid must be 0, 1 or 2; any other value, or a missing billid, redirects away.
				if (billid==-1 || mindid<0 || mindid>2)
					Response.Redirect("eventpage.aspx?code=1");
				if (AccountRank < (int)AccountRanks.Member)	
					Response.Redirect("enable.aspx?frompage=billindex.aspx");
				string mysql,selstr;
				Account account=new Account();
				DataSet dset=new DataSet();
				cMyResult myresult=new cMyResult();
				mysql=" select * from "+cMyConf.TNamePrefix+"_bill where billid="+billid;
				dset=account.MyExecuteDataset(mysql);
				if (dset.Tables[0].Rows.Count!=1)
					Response.Redirect("eventpage.aspx?code=1");
				int st=cMyString.ToInt(dset.Tables[0].Rows[0]["status"],-1);
				// Any status other than 0 redirects away before a vote is written.
				if (st!=0)
					Response.Redirect("eventpage.aspx?code=5");
				if (mindid==2)
				{
					// AccountID is saved in ViewState because the comment is written on a later
					// postback in txtReg_Click.
					accountidCopy=AccountID;
					txtContent.Attributes.Add("onblur","isOver(this,1000);");
					lblBill.Text="针对动议『"+this.GetSubString(dset.Tables[0].Rows[0]["content"],15)+"』的保留意见：";
					mysql=" select comment from "+cMyConf.TNamePrefix+"_vote where votemind=2 and billid="+billid+" and postuid="+AccountID;
					dset=account.MyExecuteDataset(mysql);
					if (dset.Tables[0].Rows.Count==1)
						txtContent.Text=dset.Tables[0].Rows[0]["comment"].ToString();
				}
				else
				{
					mysql=" delete from "+cMyConf.TNamePrefix+"_vote where billid="+billid+" and postuid="+AccountID;
					// The delete and insert go out as one batch, so each submission leaves this
					// user with one fresh row for the bill.
					selstr=mysql+" insert into "+ cMyConf.TNamePrefix+ "_vote (billid,votemind,postuid,posttime) values ("+billid+","+mindid+","+AccountID+",getdate())";
					myresult=account.MyExecuteNonQuery(selstr);
					if (myresult.HasError)
						Response.Redirect("eventpage.aspx?code=13");
					else
						Response.Redirect("billdetail.aspx?billid="+billid);
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
            this.txtReg.Click += new System.EventHandler(this.txtReg_Click);
			this.Load += new System.EventHandler(this.Page_Load);
        }
		private void txtReg_Click(object sender, System.EventArgs e)
		{
			Account account=new Account();
			DataSet dset=new DataSet();
			cMyResult myresult=new cMyResult();
			string mysql;
			mysql=" delete from "+cMyConf.TNamePrefix+"_vote where billid="+billid+" and postuid="+accountidCopy;
			// votemind is fixed at 2 here, and single quotes in the comment are doubled to fit
			// inside the SQL string literal.
			string selstr=mysql+" insert into "+ cMyConf.TNamePrefix+ "_vote (billid,votemind,comment,postuid,posttime) values ("+billid+",2,'"+this.txtContent.Text.Trim().Replace("'","''")+"',"+accountidCopy+",getdate())";
			myresult=account.MyExecuteNonQuery(selstr);
			if (myresult.HasError)
				Response.Redirect("eventpage.aspx?code=13");
			else
				Response.Redirect("billdetail.aspx?billid="+billid);

		}
		#region GetSubString获取按实际字节数计的字符串
		/// <summary>
		/// Thin wrapper over cMyString.Forepart, used for the bill excerpt with a limit of 15.
		/// </summary>
		public string GetSubString(object name,int limitlen)
		{
			return cMyString.Forepart(name,limitlen,true);
		}
		#endregion
	}
}
