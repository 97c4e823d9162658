/*
 * Keeps a small table as an XML file through the XML helper, addressed with query strings written
 * in parentheses. CreateDB fixes the file name, adding .xdb when needed, and seeds a DB root with
 * Count and LastTime nodes. Insert and InsertEx add Row nodes whose id is the current Count and
 * then raise Count. Select, Update and Delete find rows by column lists and name=value conditions.
 * Each method opens the document and closes it when done, and all of them act on the file name
 * last set by CreateDB, so CreateDB must run first. Most methods log exceptions and return false,
 * null or -1.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Wellevio.XMLDB
{
    public class DB
    {
        /// <summary>
        /// The same helper serves every call on this instance, so the file name set by CreateDB
        /// carries over to later calls.
        /// </summary>
        public DB()
        {
            _XML = new XML();

        }

        #region public method
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="db"></param>
        public bool CreateDB(string db)
        {
            //创建并打开文档

            try
            {
                // IndexOf greater than 0 treats a name that contains the suffix after its first
                // character as already complete. For example, "mail" becomes "mail.xdb", while
                // "mail.xdb" is kept as it is.
                if (db.IndexOf(".xdb") > 0)
                {
                    _XML.FileName = db;
                }
                else
                {
                    _XML.FileName = db + @".xdb";
                }

                _XML.OpenXML();

                // An existing file is left as it is, so calling CreateDB again only selects it. A
                // new file gets a DB root with Count set to 0 and LastTime set to the current
                // time, written as a Windows file-time number.
                if (!_XML.IsFileExist) //判断是否已经存在该文件
                {
                    _XML.RootNode(@"DB");
                    object hNode = _XML.Node(@"Count");
                    _XML.AddNode(@"DB", hNode, @"0");
                    object filetime = _XML.Node("LastTime");
                    _XML.AddNode("DB", filetime, System.DateTime.Now.ToFileTime().ToString());
                }


                _XML.CloseXML();

                return true;

            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "CreateDBError:" + ex.ToString());

                _XML.CloseXML();
                return false;
            }
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="KvTable"></param>
        /// <returns></returns>
        public bool Insert(Dictionary<string, string> KvTable)
        {
            // GetRowCount opens and closes the document by itself, so it runs before OpenXML here,
            // and SetRowCount runs after CloseXML. This keeps each open/close pair separate.
            try
            {
                //先获取个数，表内本比较话内，所以id就是从0开始的递增序列
                RowCount = GetRowCount();
                _XML.OpenXML();
                //设定一个节点hRow用来存储，行
                object hRow = _XML.Node(@"Row");


                //攒ID,此项是必须的,而且代码需要明确
                _XML.ChildNodeVal(hRow, "id", RowCount.ToString());
                //攒剩余项
                foreach (KeyValuePair<string, string> kv in KvTable)
                {
                    _XML.ChildNodeVal(hRow, kv.Key, kv.Value);
                }

                // The row is added as the last child of DB.
                _XML.AddNode("DB", hRow);
                _XML.CloseXML();
                // Count grows by one per insert and Delete never lowers it, so ids keep rising and
                // are not reused. With Count at 3, the new row gets id 3 and Count becomes 4.
                RowCount = RowCount + 1;
                SetRowCount(RowCount);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "InsertError:" + ex.ToString());
                _XML.CloseXML();
                return false;
            }

            return true;

        }

        /// <summary>
        /// Works like Insert, except that isFirst places the row as the first child of DB. The id
        /// still comes from Count, so when rows go first the ids no longer follow document order.
        /// </summary>
        public bool InsertEx(Dictionary<string, string> KvTable,bool isFirst)
        {
            try
            {
                //先获取个数，表内本比较话内，所以id就是从0开始的递增序列
                RowCount = GetRowCount();
                _XML.OpenXML();
                //设定一个节点hRow用来存储，行
                object hRow = _XML.Node(@"Row");


                //攒ID,此项是必须的,而且代码需要明确
                _XML.ChildNodeVal(hRow, "id", RowCount.ToString());
                //攒剩余项
                foreach (KeyValuePair<string, string> kv in KvTable)
                {
                    _XML.ChildNodeVal(hRow, kv.Key, kv.Value);
                }
                if(isFirst)
                    _XML.AddFirstNode("DB", hRow);
                else
                    _XML.AddNode("DB", hRow);
            
                _XML.CloseXML();
                RowCount = RowCount + 1;
                SetRowCount(RowCount);
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "InsertExError:" + ex.ToString());
                _XML.CloseXML();
                return false;
            }

            return true;

        }

        /// <summary>
        /// Accepts "(columns|name=value)" or "(columns)". For "(ID,NUM|ID=1)", rows whose ID child
        /// is 1 are picked and each result row holds cells named ID and NUM; "(ID,NUM)" returns
        /// every Row. Names and values are trimmed. Returns null on an exception, and an empty grid
        /// when no row matches.
        /// </summary>
        public DBGrid Select(string str)
        {
            DBGrid dbgrid = null;
            try
            {
                _XML.OpenXML();
                dbgrid = new DBGrid();

                // TrimStart and TrimEnd strip every leading and trailing parenthesis, not just one
                // of each.
                string strTemp = str.TrimStart('(');
                object nodes;
                string[] columnlist;

                string strTemp2 = strTemp.TrimEnd(')');
                //(ID,NUM|ID=1)
                if (strTemp2.IndexOf(@"=") > 0)
                {   //有=号，筛选出值
                    // The condition is read only from the text between the first and second bar,
                    // and only from its first = sign.
                    string[] strTemp2Split = strTemp2.Split('|');
                    string[] strCondition = strTemp2Split[1].Split('=');
                    columnlist = strTemp2Split[0].Split(',');
                    nodes = _XML.GetNodes(@"Row", strCondition[0].Trim(), strCondition[1].Trim());
                }
                else
                {
                    //无=号，直接选值
                    columnlist = strTemp2.Split(',');
                    nodes = _XML.GetNodes(@"Row");
                }

                for (int i = 0; i < _XML.GetNodesCount(nodes); ++i)
                {
                    DBRow _DBRow = new DBRow();
                    for (int j = 0; j < columnlist.Length; ++j)
                    {
                        DBCell _DBCell = new DBCell();
                        _DBCell.Name = columnlist[j].Trim();
                        _DBCell.Value = _XML.GetChildNodeValue(_XML.GetNodeFromNodes(nodes, i), columnlist[j].Trim());
                        _DBRow.SetValue(_DBCell);
                    }
                    dbgrid.SetRow(_DBRow);
                }
                _XML.CloseXML();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SelectError:" + ex.ToString());
                _XML.CloseXML();
                return null;
            }

            return dbgrid;
        }

        /// <summary>
        /// Uses the same query syntax, but returns at most count of the matching rows, starting at
        /// position index.
        /// </summary>
        public DBGrid Select(string str,int index,int count)
        {
            DBGrid dbgrid = null;
            try
            {
                _XML.OpenXML();
                dbgrid = new DBGrid();

                string strTemp = str.TrimStart('(');
                object nodes;
                string[] columnlist;

                string strTemp2 = strTemp.TrimEnd(')');
                //(ID,NUM|ID=1)
                if (strTemp2.IndexOf(@"=") > 0)
                {   //有=号，筛选出值
                    string[] strTemp2Split = strTemp2.Split('|');
                    string[] strCondition = strTemp2Split[1].Split('=');
                    columnlist = strTemp2Split[0].Split(',');
                    nodes = _XML.GetNodes(@"Row", strCondition[0].Trim(), strCondition[1].Trim());
                }
                else
                {
                    //无=号，直接选值
                    columnlist = strTemp2.Split(',');
                    nodes = _XML.GetNodes(@"Row");
                }

                int curcount = 0;
                // curcount is the smaller of count and the number of matches left after index.
                // With 10 matches, index 2 and count 5, it is 5 (rows 2 to 6); with index 8, it is
                // 2 (rows 8 and 9).
                if (_XML.GetNodesCount(nodes) - index > count)
                {
                    curcount = count;
                }
                else
                {
                    curcount = _XML.GetNodesCount(nodes) - index;
                }


                for (int i = index; i < curcount+index; ++i)
                {
                    DBRow _DBRow = new DBRow();
                    for (int j = 0; j < columnlist.Length; ++j)
                    {
                        DBCell _DBCell = new DBCell();
                        _DBCell.Name = columnlist[j].Trim();
                        _DBCell.Value = _XML.GetChildNodeValue(_XML.GetNodeFromNodes(nodes, i), columnlist[j].Trim());
                        _DBRow.SetValue(_DBCell);
                    }
                    dbgrid.SetRow(_DBRow);
                }
                _XML.CloseXML();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SelectError:" + ex.ToString());
                _XML.CloseXML();
                return null;
            }

            return dbgrid;
        }

        /// <summary>
        /// Accepts "(assignments|name=value)", for example "(NUM=250,MODE=dialer|ID=1)". The
        /// condition part is required, and every assignment is applied to each matching row, with
        /// names and values trimmed. When no row matches, nothing is written and the result is
        /// still true.
        /// </summary>
        public bool Update(string str)
        {
            try
            {
                _XML.OpenXML();
                //UPDATE (NUM=250,MODE=dialer|ID=1)
                string strTemp = str.TrimStart('(');    // 去掉括号
                object nodes;
                string[] columnlist;

                string strTemp2 = strTemp.TrimEnd(')'); // 去掉最后一个标号
                string[] strTemp2Split = strTemp2.Split('|');
                string[] strCondition = strTemp2Split[1].Split('=');
                columnlist = strTemp2Split[0].Split(',');
                nodes = _XML.GetNodes(@"Row", strCondition[0].Trim(), strCondition[1].Trim());
                for (int j = 0; j < _XML.GetNodesCount(nodes); ++j)
                {
                    for (int i = 0; i < columnlist.Length; ++i)
                    {
                        string[] strCondition2 = columnlist[i].Split('=');
                        _XML.ChangeChildNodeVal(_XML.GetNodeFromNodes(nodes, j), strCondition2[0].Trim(), strCondition2[1].Trim());

                    }

                }

                _XML.CloseXML();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "UpdateError:" + ex.ToString());
                _XML.CloseXML();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts a comma-separated list of name=value pairs that must all hold: the first pair
        /// picks the rows and each later pair narrows that set. Unlike Select and Update, names and
        /// values are not trimmed here, so spaces around commas or = signs become part of them.
        /// Count is left unchanged.
        /// </summary>
        public bool Delete(string str)
        {
            try
            {
                _XML.OpenXML();
                //DELETE (ID=1,NUM=250,MODE=dialer)
                string strTemp = str.TrimStart('(');    // 去掉括号
                object nodes;

                string strTemp2 = strTemp.TrimEnd(')'); // 去掉最后一个标号
                string[] strTemp2Split = strTemp2.Split(',');
                string[] strCondition = strTemp2Split[0].Split('=');
                nodes = _XML.GetNodes(@"Row", strCondition[0], strCondition[1]);
                for (int i = 1; i < strTemp2Split.Length; ++i)
                {
                    string[] strCondition2 = strTemp2Split[i].Split('=');
                    nodes = _XML.GetNodes(nodes, strCondition2[0], strCondition2[1]);
                }

                for (int j = 0; j < _XML.GetNodesCount(nodes); ++j)
                {
                    _XML.DeleteNode(_XML.GetNodeFromNodes(nodes, j));
                                       
                }

                _XML.CloseXML();
            }
            catch(Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DeleteError:" + ex.ToString());
                return false;
            }

            return true;
        }


        /// <summary>
        /// Adds the suffix by the same rule as CreateDB, so the same name passed to both refers to
        /// the same file. Exceptions are not caught here.
        /// </summary>
        public void DestroyDB(string db)
        {
            if (db.IndexOf(".xdb") <= 0)
            {
                db = db + ".xdb";
            }
            _XML.DeleteXML(db);
        }

        /// <summary>
        /// Applies the same suffix rule before asking the helper whether the file exists.
        /// </summary>
        public bool IsDBExist(string db)
        {
            if (db.IndexOf(".xdb") <= 0)
            {
                db = db + ".xdb";
            }
            return _XML.IsXMLExist(db);
        }

        /// <summary>
        /// Reads Count and converts it to a 32-bit integer. A missing or non-numeric value is
        /// logged and returns -1, so callers can tell a failure apart from an empty table, which
        /// returns 0.
        /// </summary>
        public int GetRowCount()
        {
            int ret = 0;
            try
            {
                _XML.OpenXML();

                string str = _XML.GetNodeVal("Count");
                ret = Convert.ToInt32(str);

                _XML.CloseXML();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetRowCountError:" + ex.ToString());
                _XML.CloseXML();
                return -1;
            }

            return ret;
        }

        /////////////////////////////////////////////////////////
        #region MARF special method
        private void SetRowCount(int count)
        {
            // Has no try/catch, so a failure reaches the caller; in Insert and InsertEx that
            // happens inside their try blocks.
            _XML.OpenXML();
            _XML.ChangeNodeVal("Count", count.ToString());
            _XML.CloseXML();
        }

        /// <summary>
        /// Returns the stored text as it is: the file-time number written by CreateDB, unless
        /// SetDBLastTime has replaced it. Returns null on an exception.
        /// </summary>
        public string GetDBLastTime()
        {
            string returnstr = null;
            try
            {
                _XML.OpenXML();
                returnstr = _XML.GetNodeVal("LastTime");
                _XML.CloseXML();
            }
            catch (Exception ex)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetDBLastTimeError:" + ex.ToString());
                _XML.CloseXML();
                return null;
            }

            return returnstr;
        }

 
        
        /// <summary>
        /// Stores whatever string it is given; the format is left to the caller. Exceptions are not
        /// caught here.
        /// </summary>
        public void SetDBLastTime(string filetime)
        {
            _XML.OpenXML();
            _XML.ChangeNodeVal("LastTime", filetime);
            _XML.CloseXML();
        }

        #endregion
        #endregion
        //////////////////////////////////////////////////////////
        #region private data
        private XML _XML;
        /// <summary>
        /// Copy of the Count node, read again from the file at the start of each insert.
        /// </summary>
        private int RowCount;

        #endregion
    }
}
