namespace VELNORIA.Web.Mod
{
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using VELNORIA.Utility;
    using VELNORIA.Commons;
    public class mod_footer : mod_basic
    {
        /// <summary>
        /// Backed by ViewState so the markup survives postbacks; a missing entry reads as an empty
        /// string.
        /// </summary>
        public string footinfo { get { return cMyString.NotNullStr(ViewState["footinfo"], ""); } set { ViewState["footinfo"] = value; } }

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                footinfo = "<div id=pagefooter>&copy;2008&nbsp;<span class=contact-pridavex><a href='http://www.classbook.example' target=_blank>classbook.example</a></span>, &nbsp;All Rights Reserved &nbsp;1.0</div>";
            }
        }
        override protected void OnInit(System.EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
