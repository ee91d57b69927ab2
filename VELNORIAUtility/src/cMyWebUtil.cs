/*
 * Builds client-side script markup for Web Forms pages and adjusts server controls: alert and
 * window-closing scripts, selecting a list item by value, rotating a comma-separated sort-field
 * list when a column is chosen, and pulling a DataGrid page index back into range. All members are
 * static and share no state.
 */
using System;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace VELNORIA.Utility
{
	public sealed class cMyWebUtil
	{
		private cMyWebUtil()
		{
		}

		public static string CreateClientScriptBlock( string script)
		{
			StringBuilder scBuilder = new StringBuilder();
			scBuilder.Append("<SCRIPT LANGUAGE=\"JAVASCRIPT\"> \n ");          
			scBuilder.Append("<!-- \n ");          
			scBuilder.Append( script );
			scBuilder.Append(" \n ");          
			scBuilder.Append("//--></SCRIPT> \n");

			return scBuilder.ToString();
		}

		public static string CreateClientAlertMessage( string message)
		{
			// JavaScriptStringEncode escapes quotes, backslashes and line breaks so the message
			// cannot end the double-quoted literal early.
			return cMyWebUtil.CreateClientScriptBlock( "alert(\"" + HttpUtility.JavaScriptStringEncode(message) +"\"); " );
		}

		/// <summary>
		/// 获取一个脚本，脚本的功能是关闭自己并且刷新父窗口
		/// </summary>
		/// <param name="bIsRefreshOpenner"></param>
		/// <returns></returns>
		public static string GetCloseAndRefreshOpenerScript(bool bIsRefreshOpenner)
		{
			StringBuilder sb=new StringBuilder();
			
			sb.Append("<script language=\"javascript\">");
			if (bIsRefreshOpenner)
			{
				// The try/catch lets window.close still run when there is no opener or the opener
				// lacks RefreshForm.
				sb.Append("  try{ ");
				sb.Append("\t\topener.RefreshForm(); "); 
				sb.Append("\t\topener.focus(); ");
				sb.Append("\t}catch(e){} ");
			}
			sb.Append("\t\twindow.close(); ");
			sb.Append("    </script> ");
			return sb.ToString();
		}
		/// <summary>
		/// 通过给定的value查找并选择listControl中的值
		/// </summary>
		/// <param name="cboInfo"></param>
		/// <param name="selectedValue"></param>
        public static void SelectWebListControl(ListControl cboInfo,object selectedValue){
			ListItem o;
			// Matching uses the value's ToString text. When nothing matches, the selection is left
			// alone.
			o=cboInfo.Items.FindByValue(selectedValue.ToString());
			if(o!=null) cboInfo.SelectedIndex=cboInfo.Items.IndexOf(o);
		}

		/// <summary>
		/// 压栈。返回新的排序字符串。
		/// <exmple>
		/// 如果原排序字符串是：SEQ,ID DESC,RECORDDATE ASC
		/// 压入最新选择的 RECORDDATE
		/// 返回： RECORDDATE DESC,SEQ,ID DESC
		/// 如果压入的是 SEQ ,那么返回： SEQ DESC,ID DESC,RECORDDATE ASC
		/// </exmple>
		/// </summary>
		/// <param name="sOldSortFields"></param>
		/// <param name="sPushedSortField"></param>
		/// <returns></returns>
		public static string PushSortField(string sOldSortFields, string sPushedSortField, int nMaxSortFieldCount)
		{
			if (sPushedSortField == null || sPushedSortField == "") return sOldSortFields;
			string[] sFields;
			string sNewSortFields = "";
			int i, lIndex, nCount = 0;


			lIndex = -1;

			// Entries are lowercased but not trimmed, so fields must be separated by bare commas,
			// and the result comes back lowercase.
			sFields = sOldSortFields.ToLower().Split(',');
			sPushedSortField = sPushedSortField.ToLower();
			for (i =0; i < sFields.Length; i ++)
			{
				// A match flips direction. Pushing "RECORDDATE" onto "seq,id desc,recorddate asc"
				// starts the result with "recorddate desc".
				if (sFields[i] == sPushedSortField || sFields[i] == sPushedSortField + " asc" || sFields[i] == sPushedSortField + " desc")
				{
					if (sFields[i].IndexOf(" desc") == -1)
						sNewSortFields = sPushedSortField + " desc";
					else
						sNewSortFields = sPushedSortField + " asc";
					lIndex = i;
					nCount = 1;
					break;
				}
			}
			// A field not already listed goes to the front without a direction.
			if (lIndex == -1)
			{
				sNewSortFields = sPushedSortField ;
				nCount = 1;
			}

			// The other fields follow in their old order, skipping the pushed one's slot and empty
			// entries, up to nMaxSortFieldCount fields in total. With a limit of 3 the example
			// gives "recorddate desc,seq,id desc".
			for (i =0; i < sFields.Length; i ++)
			{
				if (nCount < nMaxSortFieldCount && sFields[i] != "" && i != lIndex)
				{
					sNewSortFields = sNewSortFields + "," + sFields[i];
					nCount ++;
				}
			}
			if (sNewSortFields.Substring(0, 1) == ",")
				sNewSortFields = sNewSortFields.Substring(1);

			return sNewSortFields;

		}

		public static void CheckDataGridPageIndex(DataGrid grdList, DataView dvList)
		{
			if (grdList.CurrentPageIndex < 0) grdList.CurrentPageIndex = 0;
			// A page size of zero or less cannot give a page count, so only the negative-index
			// clamp applies.
			if (grdList.PageSize <= 0) return;
			// Page count rounds up, so 45 rows at 10 per page give 5 pages and an index of 7 moves
			// to 4. With no rows the index becomes 0.
			int nPageCount = (int)Math.Ceiling(dvList.Count * 1.0 / grdList.PageSize);
			if (grdList.CurrentPageIndex >= nPageCount) 
			{
				int nLastPageIndex = nPageCount - 1;
				if (nLastPageIndex < 0) nLastPageIndex = 0;
				grdList.CurrentPageIndex = nLastPageIndex;
			}
		}

		public static void CheckDataGridPageIndex(DataGrid grdList, DataSet dsList)
		{
			if (grdList.CurrentPageIndex < 0) grdList.CurrentPageIndex = 0;
			if (grdList.PageSize <= 0) return;
			// Same clamp, using the row count of the DataSet's first table, which must exist.
			int nPageCount = (int)Math.Ceiling(dsList.Tables[0].Rows.Count * 1.0 / grdList.PageSize);
			if (grdList.CurrentPageIndex >= nPageCount) 
			{
				int nLastPageIndex = nPageCount - 1;
				if (nLastPageIndex < 0) nLastPageIndex = 0;
				grdList.CurrentPageIndex = nLastPageIndex;
			}
		}


	}
}
