/*
 * Fills web list controls from database queries, reads and saves rows of the Com_Code table as
 * ComCode objects, and checks upload file extensions. Every bind method follows one order: query,
 * set the data source and value/text columns, DataBind, optionally insert a leading "all" item,
 * then select a default through cMyWebUtil.SelectWebListControl. The short overloads only supply
 * defaults and forward to the longest method of their group. ComCode carries one Com_Code row
 * between GetComCode, SaveComCode and their callers.
 */
using System;
using System.Data;
using System.IO;
using System.Web.UI.WebControls;
using VELNORIA.Utility;

namespace VELNORIA.Commons {
    /// <summary>
    ///     工具类
    /// </summary>
    public class Utilities : cMyDataOptBase {
        public Utilities() {
            
        }

        #region 绑定省代码

        #region BindProvinceData 绑定省代码

        /// <summary>
        ///     绑定省代码数据
        /// </summary>
        /// <param name="cboProvince"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        /// <param name="defaultProvinceID"></param>
        public static void BindProvinceData(ListControl cboProvince, bool includeAll, string allCaption, string allValue,
                                            int defaultProvinceID) {
            var dbLocal = new Regn_CommOpts();
            // Only provinces with Status 0 are listed; sorting by name happens on the view, not in
            // the query.
            DataView dvRegion = dbLocal.GetProvinceList("Status=0").Tables[0].DefaultView;
            dvRegion.Sort = "Province_Name";
            cboProvince.DataSource = dvRegion;
            cboProvince.DataValueField = "Province_ID";
            cboProvince.DataTextField = "Province_Name";
            cboProvince.DataBind();
            // The "all" item is inserted after DataBind because binding rebuilds the item list and
            // would drop an item added earlier; index 0 puts it first.
            if (includeAll) cboProvince.Items.Insert(0, new ListItem(allCaption, allValue));
            // Selection runs last so the inserted item can be chosen too.
            cMyWebUtil.SelectWebListControl(cboProvince, defaultProvinceID.ToString());
        }

        /// <summary>
        ///     绑定省代码数据
        /// </summary>
        /// <param name="cboProvince"></param>
        /// <param name="defaultProvinceID"></param>
        public static void BindProvinceData(ListControl cboProvince, int defaultProvinceID) {
            // Always adds the placeholder item with value "-1".
            BindProvinceData(cboProvince, true, "-请选择省-", "-1", defaultProvinceID);
        }

        /// <summary>
        ///     绑定省代码数据
        /// </summary>
        /// <param name="cboProvince"></param>
        public static void BindProvinceData(ListControl cboProvince) {
            // A default of -1 equals the placeholder's value "-1", so that item is the one asked
            // for.
            BindProvinceData(cboProvince, -1);
        }

        #endregion

        #endregion

        #region 公用代码

        #region GetComCode 代码明细

        /// <summary>
        ///     代码明细
        /// </summary>
        /// <param name="typeID"></param>
        /// <param name="codeID"></param>
        /// <returns></returns>
        public static ComCode GetComCode(int typeID, int codeID) {
            // Type_ID and Code_ID together identify a code; only the first matching row is used.
            string sql = "select * from Com_Code where Type_ID=" + typeID + " and Code_ID=" + codeID;
            DataSet ds = ExecuteDataset(sql);
            if (ds.Tables[0].Rows.Count > 0)
                return new ComCode(ds.Tables[0].Rows[0]);
            // Null, not an empty ComCode, means no row matched, so callers must check before use.
            return null;
        }


        /// <summary>
        ///     代码明细
        /// </summary>
        /// <param name="type"></param>
        /// <param name="codeID"></param>
        /// <returns></returns>
        public static ComCode GetComCode(ComType type, int codeID) {
            // The enum is cast to its integer, e.g. ComType.TradeType becomes Type_ID 2.
            return GetComCode((int) type, codeID);
        }

        #endregion

        #region GetComCodeList 获得种类代码

        /// <summary>
        ///     获得种类代码列表
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static DataSet GetComCodeList(int typeID, string strFilter) {
            string sql = "select * from Com_Code where Type_ID=" + typeID;
            // A filter of only spaces counts as empty; a non-empty one is joined with "and" and
            // must be a valid condition on Com_Code columns. A null filter throws on Trim.
            if (strFilter.Trim().Length > 0)
                sql += " and  " + strFilter;
            // Rows come back ordered by Code_ID, which is the order bound lists show.
            sql += " order by Code_ID";
            return ExecuteDataset(sql);
        }

        /// <summary>
        ///     获得种类代码列表
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static DataSet GetComCodeList(int typeID) {
            return GetComCodeList(typeID, "");
        }

        #endregion

        #region SaveComCode 代码保存

        /// <summary>
        ///     代码保存
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static cMyResult SaveComCode(ComCode code) {
            string sql = "select * from Com_Code where Type_ID=" + code.TypeID + " and Code_ID=" + code.CodeID;
            // The same (Type_ID, Code_ID) pair decides update versus insert, and the update never
            // changes those key columns.
            if (HasResultRecord(sql)) {
                sql = "update Com_Code set Code_Name=" + QuotedToDBStr(code.CodeName);
                sql += ",Code_Value=" + QuotedToDBStr(code.CodeValue);
                sql += ",Description=" + QuotedToDBStr(code.Description);
                // Numeric fields are concatenated as numbers, while string fields go through
                // QuotedToDBStr.
                sql += ",Status=" + code.Status;
                sql += ",List_Order=" + code.ListOrder;
                sql += " where Type_ID=" + code.TypeID + " and Code_ID=" + code.CodeID;
            } else {
                sql = "insert Com_Code(Type_ID,Code_ID,Code_Name,Code_Value,Description,List_Order,Status) values(";
                sql += code.TypeID + ",";
                sql += code.CodeID + ",";
                sql += QuotedToDBStr(code.CodeName) + ",";
                sql += QuotedToDBStr(code.CodeValue) + ",";
                sql += QuotedToDBStr(code.Description) + ",";
                sql += code.ListOrder + ",";
                sql += code.Status;
                sql += ") ";
            }

            int n = ExecuteNonQuery(sql);
            var result = new cMyResult();
            // Success means exactly one affected row; zero rows, or an update touching more than
            // one, is reported as a failure message without throwing.
            if (n == 1) {
                result.HasError = false;
                result.Message = "保存成功";
            } else {
                result.HasError = true;
                result.Message = "保存失败";
            }
            return result;
        }

        #endregion

        #endregion

        #region 软件卡

        #region BindCardData 绑定软件卡下拉列表

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        /// <param name="filterSQL"></param>
        /// <param name="defaultCardID"></param>
        public static void BindCardData(DropDownList cboCardInfo, bool includeAll,
                                        string allCaption, string allValue,
                                        string filterSQL, int defaultCardID) {
            // Without a filter all cards are listed; with one, the filter becomes the whole where
            // clause.
            string sql = "select Card_ID,Full_Name from Card_Info   ";
            if (filterSQL.Trim().Length > 0)
                sql += " where " + filterSQL;
            sql += " order by List_Order ";
            DataSet ds = ExecuteDataset(sql);
            // A DataSet bound with no DataMember supplies its first table.
            cboCardInfo.DataSource = ds;
            cboCardInfo.DataValueField = "Card_ID";
            cboCardInfo.DataTextField = "Full_Name";
            cboCardInfo.DataBind();
            if (includeAll) cboCardInfo.Items.Insert(0, new ListItem(allCaption, allValue));
            cMyWebUtil.SelectWebListControl(cboCardInfo, defaultCardID.ToString());
        }


        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        /// <param name="gameID"></param>
        /// <param name="defaultCardID"></param>
        /// <param name="isIncludeNotUse"></param>
        public static void BindCardData(DropDownList cboCardInfo, bool includeAll,
                                        string allCaption, string allValue,
                                        int gameID, int defaultCardID, bool isIncludeNotUse) {
            // Conditions are added to an empty filter through AddToWhereSQL with "and". Example:
            // gameID 5 with isIncludeNotUse false adds Status=0 and Game_ID=5; gameID 0 or below
            // adds no game condition, and isIncludeNotUse true drops the Status condition.
            string filterSQL = "";
            if (!isIncludeNotUse)
                cMyString.AddToWhereSQL(ref filterSQL, "Status=0", "and");
            if (gameID > 0) cMyString.AddToWhereSQL(ref filterSQL, "Game_ID=" + gameID, "and");
            BindCardData(cboCardInfo, includeAll, allCaption, allValue, filterSQL, defaultCardID);
        }

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        /// <param name="gameID"></param>
        /// <param name="defaultCardID"></param>
        public static void BindCardData(DropDownList cboCardInfo, bool includeAll,
                                        string allCaption, string allValue,
                                        int gameID, int defaultCardID) {
            // Passes false, so cards whose Status is not 0 are left out.
            BindCardData(cboCardInfo, includeAll, allCaption, allValue, gameID, defaultCardID, false);
        }

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="gameID"></param>
        /// <param name="defaultCardID"></param>
        public static void BindCardData(DropDownList cboCardInfo, int gameID, int defaultCardID) {
            // Adds a leading "all cards" item valued "-1" ahead of the cards.
            BindCardData(cboCardInfo, true, "--全部软件卡--", "-1", gameID, defaultCardID);
        }

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="gameID"></param>
        /// <param name="defaultCardID"></param>
        /// <param name="isIncludeNotUse"></param>
        public static void BindCardData(DropDownList cboCardInfo, int gameID,
                                        int defaultCardID, bool isIncludeNotUse) {
            BindCardData(cboCardInfo, true, "--全部软件卡--", "-1", gameID, defaultCardID, isIncludeNotUse);
        }

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        /// <param name="gameID"></param>
        public static void BindCardData(DropDownList cboCardInfo, int gameID) {
            // No leading item here, yet -1 is still passed as the default.
            BindCardData(cboCardInfo, false, "", "-1", gameID, -1);
        }

        /// <summary>
        ///     绑定软件卡下拉列表
        /// </summary>
        /// <param name="cboCardInfo"></param>
        public static void BindCardData(DropDownList cboCardInfo) {
            // Lists Status 0 cards of every game, with -1 as default, which equals the value of
            // the leading item.
            BindCardData(cboCardInfo, -1, -1);
        }

        #endregion

        #endregion

        #region 绑定公用代码

        #region BindComCodeData 绑定公用代码

        /// <summary>
        ///     绑定公用代码
        /// </summary>
        /// <param name="cboCode"></param>
        /// <param name="typeID"></param>
        /// <param name="strFilterSQL"></param>
        /// <param name="includeAll"></param>
        public static void BindComCodeData(ListControl cboCode, int typeID, string strFilterSQL,
                                           bool includeAll, string allCaption, string allValue, string defaultValue) {
            // Lists show Code_Name as text and Code_ID as value; Code_Value is not used.
            DataSet ds = GetComCodeList(typeID, strFilterSQL);
            cboCode.DataSource = ds;
            cboCode.DataValueField = "Code_ID";
            cboCode.DataTextField = "Code_Name";
            cboCode.DataBind();
            if (includeAll) cboCode.Items.Insert(0, new ListItem(allCaption, allValue));
            cMyWebUtil.SelectWebListControl(cboCode, defaultValue);
        }


        /// <summary>
        ///     绑定公用代码
        /// </summary>
        /// <param name="cboCode"></param>
        /// <param name="typeID"></param>
        /// <param name="strFilterSQL"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        public static void BindComCodeData(ListControl cboCode, int typeID, string strFilterSQL,
                                           bool includeAll, string allCaption, string allValue) {
            // The default equals allValue, so with includeAll true the leading item is the one
            // asked for.
            BindComCodeData(cboCode, typeID, strFilterSQL, includeAll, allCaption, allValue, allValue);
        }

        /// <summary>
        ///     绑定公用代码
        /// </summary>
        /// <param name="cboCode"></param>
        /// <param name="typeID"></param>
        /// <param name="includeAll"></param>
        public static void BindComCodeData(ListControl cboCode, int typeID,
                                           bool includeAll, string allCaption, string allValue, string defaultValue) {
            BindComCodeData(cboCode, typeID, "", includeAll, allCaption, allValue, defaultValue);
        }

        /// <summary>
        ///     绑定公用代码
        /// </summary>
        /// <param name="cboCode"></param>
        /// <param name="typeID"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        public static void BindComCodeData(ListControl cboCode, int typeID,
                                           bool includeAll, string allCaption, string allValue) {
            // Again passes allValue as the default value.
            BindComCodeData(cboCode, typeID, includeAll, allCaption, allValue, allValue);
        }

        /// <summary>
        ///     绑定公用代码
        /// </summary>
        /// <param name="cboCode"></param>
        /// <param name="type"></param>
        /// <param name="includeAll"></param>
        /// <param name="allCaption"></param>
        /// <param name="allValue"></param>
        public static void BindComCodeData(ListControl cboCode, ComType type, bool includeAll,
                                           string allCaption, string allValue) {
            BindComCodeData(cboCode, (int) type, includeAll, allCaption, allValue);
        }

        #endregion

        #endregion

        public static void TestImgPictureFileName(string fileName) {
            // Lowercasing first makes the check case-insensitive, so "A.JPG" passes.
            string name = fileName.ToLower();
            // GetExtension returns only the last extension with its dot, so "a.jpeg" and a name
            // with no extension are rejected.
            string ext = Path.GetExtension(name);
            if (ext != ".gif" && ext != ".jpg" && ext != ".bmp")
                throw new ArgumentOutOfRangeException("只允许使用JPG,GIF,BMP格式的图片！");
        }

        public static void TestRegFileName(string fileName) {
            string name = fileName.ToLower();
            string ext = Path.GetExtension(name);
            // Only the last suffix counts, so "a.tar.zip" passes as ".zip".
            if (ext != ".key" && ext != ".txt" && ext != ".reg" && ext != ".dat" && ext != ".zip" && ext != ".rar")
                throw new ArgumentOutOfRangeException("只允许使用key,txt,reg,dat,zip,rar格式的文件！");
        }
    }

    /// <summary>
    ///     公用代码
    /// </summary>
    public class ComCode {
        /// <summary>
        /// The three-argument constructor leaves mListOrder at 0.
        /// </summary>
        private int mCodeID;
        private string mCodeName;
        private string mCodeValue;
        private string mDescription;
        private int mListOrder;
        private int mStatus;
        private int mTypeID;

        public ComCode(int typeID, int codeID, string codeName) {
            mTypeID = typeID;
            mCodeID = codeID;
            mCodeName = codeName;
            // With only a name given, the name doubles as the value; Description becomes empty and
            // Status 0.
            mCodeValue = codeName;
            mDescription = "";
            mStatus = 0;
        }

        /// <summary>
        ///     构造公用代码对象
        /// </summary>
        /// <param name="drCode"></param>
        public ComCode(DataRow drCode) {
            // Columns are parsed in order and any failure is swallowed, so fields after the
            // failing column keep their defaults. Example: an empty List_Order makes int.Parse
            // throw, leaving ListOrder and Status at 0 while type, code, name, value and
            // description are already set. A missing column ends parsing the same way.
            try {
                mTypeID = int.Parse(drCode["Type_ID"].ToString());
                mCodeID = int.Parse(drCode["Code_ID"].ToString());
                mCodeName = drCode["Code_Name"].ToString();
                mCodeValue = drCode["Code_Value"].ToString();
                mDescription = drCode["Description"].ToString();
                mListOrder = int.Parse(drCode["List_Order"].ToString());
                mStatus = int.Parse(drCode["Status"].ToString());
            } catch {
            }
        }

        public int CodeID {
            get { return mCodeID; }
            set { mCodeID = value; }
        }

        public int TypeID {
            get { return mTypeID; }
            set { mTypeID = value; }
        }

        public string CodeName {
            get { return mCodeName; }
            set { mCodeName = value; }
        }

        public string CodeValue {
            get { return mCodeValue; }
            set { mCodeValue = value; }
        }

        public string Description {
            get { return mDescription; }
            set { mDescription = value; }
        }

        public int ListOrder {
            get { return mListOrder; }
            set { mListOrder = value; }
        }

        public int Status {
            get { return mStatus; }
            set { mStatus = value; }
        }
    }
}
