/*
 * Keeps one XML file in the application's isolated storage and offers read, add, change and delete
 * operations on it. OpenXML opens or creates the file named by FileName and keeps the stream in
 * mFileStream, which the file-based methods then reuse. Each edit rewinds that stream, loads the
 * whole document, changes the tree in memory, truncates the stream and saves the whole document
 * back, so every change rewrites the file. Node handles travel as object and are cast back to
 * XElement or IEnumerable<XElement>. Most methods catch exceptions, log them through NELog and
 * return null, false, 0 or nothing instead; callers open first, write a root with RootNode on a
 * new file, and close when done.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.Text;

namespace Wellevio.XMLDB
{
    public class XML
    {
        /// <summary>
        /// Store handle; OpenXML, DeleteXML and IsXMLExist each fetch it again from
        /// GetUserStoreForApplication.
        /// </summary>
        IsolatedStorageFile _isf;
        public string FileName { get; set; }
        /// <summary>
        /// True when OpenXML found the file already there, false when it had to create it, in which
        /// case the file is empty and has no root yet.
        /// </summary>
        public bool IsFileExist { get; internal set; }
        /// <summary>
        /// Shared stream for the file. It is null until OpenXML succeeds; methods that test for
        /// null then do nothing, the others throw and log the error.
        /// </summary>
        public IsolatedStorageFileStream mFileStream { get; set; }
        public XML()
        {
        }

        /// <summary>
        /// Returns true once a read/write stream is open. A missing file is created with length 0,
        /// so any Load on it fails until RootNode has written a root element.
        /// </summary>
        public bool OpenXML()
        {
            try
            {
                _isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (_isf.FileExists(FileName))
                {
                    mFileStream = new IsolatedStorageFileStream(FileName, FileMode.Open, FileAccess.ReadWrite, _isf);
                    IsFileExist = true;
                }
                else
                {
                    mFileStream = new IsolatedStorageFileStream(FileName, FileMode.Create, FileAccess.ReadWrite, _isf);
                    IsFileExist = false;
                }

                if (mFileStream != null)
                {
                    return true;
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "OpenXMLError:" + exp.ToString());
                return false;
            }

            return false;
        }

        /// <summary>
        /// 获得子节点 
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="chnode"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public object GetNodes(object nodes, string chnode, string val)
        {
            try
            {
                // Filters elements the caller already holds, such as a sequence from
                // GetNodes(string), rather than reading the file.
                mFileStream.Seek(0, SeekOrigin.Begin);
                // A nodes value that is not a sequence of XElement becomes null here; Where then
                // throws ArgumentNullException, which is logged, and null is returned.
                IEnumerable<XElement> element = nodes as IEnumerable<XElement>;
                // The query is lazy: the filter runs only when the caller enumerates it, outside
                // this try. A row without a chnode child casts to null, so it matches only when
                // val is null.
                var infos = from info in element
                            where (string)info.Element(chnode) == val
                            select info;
                return infos;
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodesError:" + exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="node"></param>
        public bool DeleteNode(object node)
        {
            try
            {
                if (mFileStream != null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    // The handle comes from an earlier load and is not part of the tree just
                    // loaded, so the matching Row is found again by the text of its "id" child.
                    XElement objectNode = node as XElement;
                    foreach (XElement xe in xmlDocument.Root.Elements("Row"))
                    {
                        // A Row without an "id" child, or a handle without one, throws
                        // NullReferenceException; the error is logged, false is returned and the
                        // file is left as it was, because Save is never reached.
                        if (xe.Element("id").Value == objectNode.Element("id").Value)
                        {
                            xe.Remove();    //删除节点  
                            // Leaving the loop right after Remove means only the first Row with
                            // that id is deleted, and the loop never steps on from the removed
                            // element.
                            break;
                        }
                    }
                    // Truncating first matters because the new text may be shorter than the old;
                    // leftover bytes would follow the closing tag and break the next Load.
                    // SetLength(0) also pulls the position, left at the end by Load, back to 0, so
                    // Save writes from the start.
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }

            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DeleteNodeError:" + exp.ToString());
                return false;
            }
            // True is also returned when no stream is open or no Row matched.
            return true;
        }

        /// <summary>
        /// 关闭XML文件
        /// </summary>
        public void CloseXML()
        {
            if (mFileStream == null)
            {
                return;
            }
            // A closed stream reports both CanRead and CanWrite as false, so a second call does
            // nothing; mFileStream keeps its reference either way.
            if (mFileStream.CanRead || mFileStream.CanWrite)
            {
                mFileStream.Close();
            }
        }


        /// <summary>
        /// 删除特定节点
        /// </summary>
        /// <param name="val"></param>
        public void DeleteNode(string val)
        {
            try
            {
                if (mFileStream!=null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    // ToList takes a snapshot, so removing items inside the loop cannot end the
                    // enumeration early.
                    IEnumerable<XElement> infos = (from info in xmlDocument.Root.Elements("item")
                                                   select info).ToList();         //载入
                    foreach (XElement info in infos)
                    {
                        // Matches on any direct child, and Value joins all descendant text. With
                        // val "3", both <item><id>3</id></item> and <item><n>3</n></item> are
                        // removed; every match goes, not just the first.
                        if (info.Elements().Any(e => e.Value == val))
                        {
                            info.Remove();    //删除节点   
                        }
                    }
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
                
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DeleteNodeError:" + exp.ToString());
            }

        }
        /// <summary>
        /// 修改子节点的值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chnode"></param>
        /// <param name="val"></param>
        /// <param name="chVal"></param>
        public void ChangeChildNodeVal(string node,string chnode, string val, string chVal)
        {
            try
            {
                if (mFileStream != null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    // The loop is safe without a snapshot because SetElementValue changes only the
                    // children of each info, never the list being walked.
                    IEnumerable<XElement> infos = (from info in xmlDocument.Root.Elements(node)
                                                   select info);         //载入
                    foreach (XElement info in infos)
                    {
                        if (info.Elements().Any(e => e.Value == val))
                        {
                            // SetElementValue replaces chnode's value if the child exists, adds it
                            // if missing, and removes it when chVal is null. Every node whose
                            // children hold val is changed.
                            info.SetElementValue(chnode, chVal);
                        }
                    }
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ChangeChildNodeValError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 修改子节点的值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chnode"></param>
        /// <param name="chVal"></param>
        public void ChangeChildNodeVal(string node, string chnode, string chVal)
        {
            try
            {
                if (mFileStream != null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    // Takes the first direct child of the root named node; if there is none, infos
                    // is null, the exception is logged and the file is not rewritten.
                    XElement infos = xmlDocument.Root.Element(node);
                    infos.SetElementValue(chnode, chVal);
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ChangeChildNodeValError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 修改子节点的值
        /// </summary>
        /// <param name="parentnode"></param>
        /// <param name="chnode"></param>
        /// <param name="chVal"></param>
        public void ChangeChildNodeVal(object parentnode, string chnode, string chVal)
        {
            try
            {
                if (mFileStream != null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    XElement objectNode = parentnode as XElement;
                    // Same id matching as DeleteNode(object): the handle belongs to an older tree,
                    // so the Row is looked up again by its "id" text, and only the first match is
                    // changed.
                    foreach (XElement xe in xmlDocument.Root.Elements("Row"))
                    {
                        if (xe.Element("id").Value == objectNode.Element("id").Value)
                        {
                            xe.SetElementValue(chnode, chVal);
                            break;
                        }
                    }
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ChangeChildNodeValError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 改变节点数值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chVal"></param>
        public void ChangeNodeVal(string node, string chVal)
        {
            try
            {
                if (mFileStream != null)
                {
                    mFileStream.Seek(0, SeekOrigin.Begin);
                    XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                    XElement infos = xmlDocument.Root;
                    // Works on direct children of the root only: adds the element if it is
                    // missing, replaces its content if present.
                    infos.SetElementValue(node, chVal);
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ChangeNodeValError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 创建根节点
        /// </summary>
        /// <param name="root"></param>
        public void RootNode(string root)
        {
            try
            {
                // Writes at the stream's current position without truncating, which fits a stream
                // just created by OpenXML, where position and length are both 0.
                XDocument xmlDocument = new XDocument(new XDeclaration("1.0", "utf-8", null),
                                                        new XElement(root)
                                                       );
                xmlDocument.Save(mFileStream);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "RootNodeError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public object Node(string node)
        {

            // Builds the element in memory only; nothing reaches the file until AddNode or
            // AddFirstNode.
            return new XElement(node);
        }

        /// <summary>
        /// 创建子节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chnode"></param>
        /// <param name="chVal"></param>
        public void ChildNodeVal(object node, string chnode, string chVal)
        {
            try
            {
                XElement infoNode = node as XElement;
                // Also memory-only; a null or non-XElement node throws NullReferenceException,
                // which is logged.
                infoNode.Add(new XElement(chnode, chVal));    //添加到工作节点中   
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "ChildNodeValError:" + exp.ToString());
            }
        }

        /// <summary>
        /// 添加到指定根节点中
        /// </summary>
        /// <param name="root"></param>
        /// <param name="node"></param>
        public void AddNode(string root, object node)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                XElement infoNode = node as XElement;
                // Element(root) matches only the root element itself, so root must be the root's
                // name; otherwise it is null, the error is logged and nothing is written. An
                // element that already has a parent, such as one from GetNodes, is added as a
                // copy.
                xmlDocument.Element(root).Add(infoNode);
                mFileStream.SetLength(0L);
                xmlDocument.Save(mFileStream);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "AddNodeError:" + exp.ToString());
            }

        }
        /// <summary>
        /// 添加节点
        /// </summary>
        /// <param name="root"></param>
        /// <param name="node"></param>
        /// <param name="val"></param>
        public void AddNode(string root, object node, string val)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                XElement infoNode = node as XElement;
                // SetValue replaces all content of the element with the text, so children added
                // earlier with ChildNodeVal are dropped.
                infoNode.SetValue(val);
                xmlDocument.Element(root).Add(infoNode);
                mFileStream.SetLength(0L);
                xmlDocument.Save(mFileStream);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "AddNodeError:" + exp.ToString());
            }
        }

        public void AddFirstNode(string root, object node)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                XElement infoNode = node as XElement;
                // AddFirst puts the new element before the root's existing children instead of
                // after them.
                xmlDocument.Element(root).AddFirst(infoNode);
                mFileStream.SetLength(0L);
                xmlDocument.Save(mFileStream);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "AddFirstNodeError:" + exp.ToString());
            }
        }
        /// <summary>
        /// 获得节点值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public string GetNodeVal(string node)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                // Value joins the text of all descendants; a missing element throws, is logged,
                // and null comes back.
                return xmlDocument.Root.Element(node).Value;
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodeValError:" + exp.ToString());
                return null;
            }

        }

        /// <summary>
        /// 查找子节点的值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chnode"></param>
        /// <returns></returns>
        public string GetChildNodeValue(string node, string chnode)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                // Looks only two levels deep, root child then its child; either one missing gives
                // null.
                return xmlDocument.Root.Element(node).Element(chnode).Value;
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetChildNodeValueError:" + exp.ToString());
                return null;
            }
        }
        /// <summary>
        /// 获得子节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="chnode"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public object GetNodes(string node, string chnode, string val)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                // Returns a lazy query over a freshly loaded tree. Changing those elements does
                // not reach the file; DeleteNode(object) and ChangeChildNodeVal(object) write
                // changes by matching their id.
                var infos = from info in xmlDocument.Root.Elements(node)
                            where (string)info.Element(chnode) == val
                            select info;
                return infos;

            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodesError:" + exp.ToString());
                return null;
            }

        }
        /// <summary>
        /// 获得子节点数
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public int GetNodesCount(object nodes)
        {
            try
            {
                var infos = nodes as IEnumerable<XElement>;
                // Count enumerates the sequence, running any lazy filter. A value that is not an
                // XElement sequence also ends in 0, the same as an empty one.
                return infos.Count();
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodesCountError:" + exp.ToString());
                return 0;
            }

        }

        /// <summary>
        /// namepath is a dot-separated chain of element names below the root: "A.B.C" walks Root,
        /// then A, B and C. An empty path yields one empty name, which XName rejects, so null is
        /// returned.
        /// </summary>
        public object GetNodeByNamePath(string namepath, bool bNeedCreate)
        {
            try
            {
                XElement node = null;
                
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                XElement current = xmlDocument.Root;
                XElement parent = xmlDocument.Root;
                string[] splitString = namepath.Split('.');
                foreach (string s in splitString)
                {
                    // parent is kept one step behind so a missing element can be attached to the
                    // right place.
                    parent = current;

                    current = current.Element(s);
                    if (current == null)
                    {
                        // With bNeedCreate, each missing step is added as an empty element, so
                        // "A.B" on <r/> builds <r><A><B/></A></r>.
                        if (bNeedCreate)
                        { 
                            node = new XElement(s);
                            parent.Add(node);
                            current = node;
                        }
                        else
                        {
                            // Without bNeedCreate the walk stops at the first missing step, and
                            // current, now null, becomes the result.
                            node = null;
                            break;
                        }
                    }
                }
                node = current;
               
                // The file is rewritten whenever bNeedCreate is true, even if every step already
                // existed. The returned element belongs to this in-memory tree, so later edits to
                // it are not saved.
                if (bNeedCreate)
                {
                    mFileStream.SetLength(0);
                    xmlDocument.Save(mFileStream);
                }
                return node;
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodeByNamePathError:" + exp.ToString());
                return null;
            }
        }

        public void SetNodeValueByNamePath(string namepath, string value)
        {
            try
            {
                XElement node = null;

                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                XElement current = xmlDocument.Root;
                XElement parent = xmlDocument.Root;
                string[] splitString = namepath.Split('.');
                foreach (string s in splitString)
                {
                    parent = current;

                    current = current.Element(s);
                    if (current == null)
                    {
                            // Unlike GetNodeByNamePath, missing steps are always created, so
                            // setting "A.B" to "x" on <r/> saves <r><A><B>x</B></A></r>.
                            node = new XElement(s);
                            parent.Add(node);
                            current = node;
                    }
                }
                node = current;
                if (node != null)
                {
                    // SetValue replaces everything inside the last element, child elements
                    // included, with the text.
                    node.SetValue(value);
                }
                

                mFileStream.SetLength(0);
                xmlDocument.Save(mFileStream);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "SetNodeValueByNamePathError:" + exp.ToString());
            }
        }

        public string GetNodeValueByNamePath(string namepath)
        {
            try
            {
                // Passes false so reading never creates elements or rewrites the file; any missing
                // step returns null.
                XElement node = GetNodeByNamePath(namepath, false) as XElement;
                if (node == null)
                {
                    return null;
                }
                return node.Value;
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodeValueByNamePathError:" + exp.ToString());
                return null;
            }
        }
        /// <summary>
        /// 获得子节点
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public object GetNodes(string node)
        {
            try
            {
                mFileStream.Seek(0, SeekOrigin.Begin);
                XDocument xmlDocument = XDocument.Load(mFileStream);  //载入
                // The sequence reads from a tree that lives on only through it; pass it to
                // GetNodesCount, GetNodeFromNodes or GetNodes(object, ...).
                return xmlDocument.Root.Elements(node);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodesError:" + exp.ToString());
                return null;
            }

        }

        public object GetNodeFromNodes(object nodes, int index)
        {
            try
            {
                var infos = nodes as IEnumerable<XElement>;
                // Index is zero-based; outside the range ElementAt throws, which is logged, and
                // null is returned. A lazy filtered sequence is enumerated again on each call.
                return infos.ElementAt(index);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetNodeFromNodesError:" + exp.ToString());
                return null;
            }
        }

        public string GetChildNodeValue(object chnode, string name)
        {
            try
            {
                // A null handle or a missing child returns null without logging; a handle that is
                // not an XElement throws and is logged.
                if (chnode != null)
                {
                    XElement node = chnode as XElement;
                    XElement chnodeobj = node.Element(name);
                    if (chnodeobj != null)
                    {
                        return chnodeobj.Value;
                    }
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "GetChildNodeValueError:" + exp.ToString());
                return null;
            }
            return null;
        }

        /// <summary>
        /// 删除XML
        /// </summary>
        public void DeleteXML()
        {
            try
            {
                _isf = IsolatedStorageFile.GetUserStoreForApplication();
                // Deletes the file named by FileName without touching mFileStream; failures are
                // only logged.
                _isf.DeleteFile(FileName); 
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DeleteXMLError:" + exp.ToString());
            }
        }
        public void DeleteXML(string xml)
        {
            try
            {
                _isf = IsolatedStorageFile.GetUserStoreForApplication();
                // Same as DeleteXML(), but for any name given, not FileName.
                _isf.DeleteFile(xml);
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "DeleteXMLError:" + exp.ToString());
            }
        }
        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public bool IsXMLExist(string xml)
        {
            try
            {
                _isf = IsolatedStorageFile.GetUserStoreForApplication();
                // Checks only that the name exists in the store; FileName and the stream are
                // untouched, and any error returns false.
                if (_isf.FileExists(xml))
                {
                    return true;
                }
            }
            catch (Exception exp)
            {
                NELog.GetInstance().Write(LogLevel.ERROR, "IsXMLExistError:" + exp.ToString());
                return false;
            }
            return false;
        }
    }
}
