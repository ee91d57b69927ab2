/*
 * Loads one template row into an instance, fills its text with placeholder values, and writes rows
 * back to the templates table through the inherited query helpers. The id constructor and
 * GetAutoTemplagesForSoftID both pass a reader to Full. SetValue queues token/value pairs that
 * GetText applies to Temp_desc. Add, Edit and Delete build SQL from the current fields, so Edit
 * and Delete need Temp_id set first. List returns joined rows without creating instances.
 */
using System;
using System.Collections;
using System.Data;
using VELNORIA.Utility;

namespace VELNORIA.Commons {
    /// <summary>
    ///     Templates 的摘要说明。
    /// </summary>
    public class Templates : cMyDataOptBase {
        private int _IsAuto = 0;
        /// <summary>
        /// Stays -1 when no row was read, so callers can tell a found template from an empty one.
        /// </summary>
        private int _Temp_id = -1;
        private string _Temp_name = "";
        private DateTime _Update_time = DateTime.Now;
        private short _Status = 1;
        private string _Temp_desc = "";
        /// <summary>
        /// names and values are parallel lists: entry i of one pairs with entry i of the other.
        /// </summary>
        private ArrayList names = new ArrayList();
        private ArrayList values = new ArrayList();

        public Templates() {
            
        }

        /// <summary>
        /// Reads only the first row; with none, temp keeps its previous values and false is
        /// returned. Fields are set through the properties, so a Temp_name over 100 characters
        /// throws before Close runs.
        /// </summary>
        public static bool Full(Templates temp, IDataReader dr) {
            bool IsSuccess = false;
            if (dr.Read()) {
                temp.Temp_id = (int) dr["Temp_id"];
                temp.Temp_name = (string) dr["Temp_name"];
                temp.Update_time = (DateTime) dr["Update_time"];
                temp.Status = (Int16) dr["Status"];
                // Concatenating with an empty string turns a database null into an empty
                // description instead of failing a cast.
                temp.Temp_desc = dr["Temp_desc"] + "";
                temp.IsAuto = ((int) dr["IsAuto"] == 1);
                IsSuccess = true;
            }
            dr.Close();
            dr = null;
            return IsSuccess;
        }

        public bool Full(IDataReader dr) {
            return Full(this, dr);
        }

        /// <summary>
        ///     用模版ID构造一个模版
        ///     Temp_name 为模版名字
        ///     Temp_desc为模版内容
        /// </summary>
        /// <param name="id">模板序号</param>
        public Templates(int id) {
            string SqlString = "select * from templates where Temp_id='" + id + "'";
            IDataReader dr = ExecuteReader(SqlString);
            // The result of Full is ignored; with no matching row Temp_id remains -1.
            Full(dr);
        }

        /// <summary>
        /// When several rows match, the first one read wins; when none match, the object returned
        /// has Temp_id -1 rather than being null.
        /// </summary>
        public static Templates GetAutoTemplagesForSoftID(int softid) {
            Templates t = new Templates();
            string SqlString = "select * from templates where soft_id='" + softid.ToString() + "' and IsAuto=1";
            IDataReader dr = ExecuteReader(SqlString);
            Templates.Full(t, dr);
            return t;
        }

//功能函数

        #region SETGET

        public bool IsAuto {
            get { return _IsAuto == 1; }
            set { _IsAuto = value ? 1 : 0; }
        }

        public int Temp_id {
            get { return _Temp_id; }
            set { _Temp_id = value; }
        }

        public string Temp_name {
            get { return _Temp_name; }
            set {
                if (value.Length > 100) throw new ArgumentException("模版名称属性只允许100个字符！");
                _Temp_name = value;
            }
        }

        public DateTime Update_time {
            get { return _Update_time; }
            set { _Update_time = value; }
        }

        public short Status {
            get { return _Status; }
            set { _Status = value; }
        }

        public string Temp_desc {
            get { return _Temp_desc; }
            set {
                if (value.Length > int.MaxValue) throw new ArgumentException("模板内容属性只允许2147483647个字符！");
                _Temp_desc = value;
            }
        }

        #endregion

        /// <summary>
        /// Duplicates are kept: the first pair with a given token replaces every occurrence,
        /// leaving nothing for later pairs with that token.
        /// </summary>
        public void SetValue(string valuename, string valuestring) {
            names.Add(valuename);
            values.Add(valuestring);
        }

        /// <summary>
        ///     返回Temp_desc替换后的文本
        ///     例如:SetValue(%cardname%,魔力宝贝)   SetValue(%price%,20)
        ///     则%cardname%replaceby 魔力宝贝、%price% replaceby 20
        /// </summary>
        /// <returns></returns>
        public string GetText() {
            string ReturnStr = Temp_desc;
            // Replacements run in insertion order on the already changed text. Example: "Card
            // %cardname% costs %price%" with ("%cardname%","X") then ("%price%","20") gives "Card
            // X costs 20". String.Replace throws on a null or empty token.
            for (int i = 0; i < names.Count; i++) ReturnStr = ReturnStr.Replace((string) names[i], (string) values[i]);
            return ReturnStr;
        }

        public void Add() {
            // An existing name raises an exception before anything is inserted; Temp_id is not
            // filled in from the new row.
            string SqlString = "select count(*) from templates where Temp_Name='" + cMyString.ToDBStr(_Temp_name) + "'";
            int result = (int) ExecuteScalar(SqlString);
            if (result != 0) throw new Exception("该名称已经存在！");
            SqlString =
                "insert into templates(IsAuto,Temp_name,Update_time,Status,Temp_desc) values("
                + _IsAuto + ",'" + cMyString.ToDBStr(_Temp_name) + "','" +
                cMyString.ToDBStr(_Update_time.ToString()) + "','" +
                cMyString.ToDBStr(_Status.ToString()) + "','" +
                cMyString.ToDBStr(_Temp_desc) + "')";
            ExecuteNonQuery(SqlString);
        }

        public void Edit() {
            string SqlString = "";
            // Every column is overwritten from the fields, and unlike Add no name check is made.
            SqlString = SqlString + "update templates set " +
                        " IsAuto=" + _IsAuto + ",Temp_name ='" + cMyString.ToDBStr(_Temp_name) +
                        "',Update_time ='" + cMyString.ToDBStr(_Update_time.ToString()) +
                        "',Status ='" + cMyString.ToDBStr(_Status.ToString()) +
                        "',Temp_desc ='" + cMyString.ToDBStr(_Temp_desc) +
                        "' where Temp_id='" + _Temp_id + "';";
            ExecuteNonQuery(SqlString);
        }

        public void Delete() {
            string SqlString = "delete from  templates where Temp_id=" + Temp_id;
            ExecuteNonQuery(SqlString);
        }

        public static DataView List(string searchStr, string orderString) {
            // An empty order falls back to highest id first, so the order clause is always added.
            if (orderString == "") orderString = "Temp_id desc";
            // "where 1=1" lets a non-empty searchStr join with a leading "and"; an empty one
            // returns all rows. Left joins keep templates without a matching card or author, with
            // those columns null.
            string SqlString =
                "select card_info.Card_ID,card_info.short_name,templates.*,author_info.View_Name from templates left join card_info on templates.Soft_id=card_info.Card_ID left join Author_info on templates.Author_id = Author_Info.Author_id  where 1=1 " +
                (searchStr == "" ? "" : " and " + searchStr + " ") + (orderString == "" ? "" : "order by " + orderString);
            return ExecuteDataset(SqlString).Tables[0].DefaultView;
        }
    }
}
