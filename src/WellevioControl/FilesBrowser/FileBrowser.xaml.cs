/*
 * Lists isolated-storage folders and files as tappable tiles in a wrap panel and lets the user
 * drill into folders with back and forward buttons. Navigation state is DirsList, the folder names
 * along the path, plus ClickCount, the depth. DirectionList joins the first ClickCount names into
 * a relative path. After ClearPanel empties the view, GetFiles loads that path into FilesList and
 * AddFiles turns the entries into tiles. Tapping a folder extends the path; tapping a file
 * highlights it and raises SelectChanged. The buttons change depth and reload on MouseDown, then
 * refresh enabled states on MouseUp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Wellevio
{
    #region FileBrowserEventArg
    /// <summary>
    /// 文件选择事件参数类
    /// </summary>
    public class FileBrowserEventArg : EventArgs
    {
        /// <summary>
        /// The browser passes its one reused SelectedFile here, so a kept reference changes on
        /// later selections.
        /// </summary>
        public File Result { get; set; }
    } 
    #endregion

    /// <summary>
    /// 文件浏览器
    /// </summary>
    public partial class FileBrowser : UserControl
    {
        #region 成员变量定义区

        /// <summary>
        /// 声明文件列表
        /// </summary>
        private List<File> FilesList;

        /// <summary>
        /// 声明IsolatedStorageFile
        /// </summary>
        private IsolatedStorageFile _isf;

        /// <summary>
        /// 当前选择的文件
        /// </summary>
        private File SelectedFile;

        /// <summary>
        /// 当前的文件夹路径
        /// </summary>
        private string FilePath;

        /// <summary>
        /// 上一个选择的文件
        /// </summary>
        private ImageWT oldImage;

        /// <summary>
        /// 选择文件的颜色
        /// </summary>
        private Color SystemColor;

        /// <summary>
        /// 文件选择事件
        /// </summary>
        public event FileBrowserSelectChangedHander SelectChanged;

        /// <summary>
        /// 是否满足刷新条件
        /// </summary>
        public bool IsNeedRefresh { get; set; }
        #endregion
         
        /// <summary>
        /// Folder names along the browsed path, root first; entries beyond ClickCount are the
        /// forward history.
        /// </summary>
        private List<string> DirsList;
        
        /// <summary>
        /// Current depth: the number of DirsList entries that form the shown path, with 0 meaning
        /// the root.
        /// </summary>
        private int ClickCount;

        /// <summary>
        /// 初始化文件浏览器
        /// </summary>
        public FileBrowser()
        {
            InitializeComponent();

            InitPage();
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void InitPage()
        {
            // Starts true so the first Loaded fills the view; when it is false, Loaded leaves the
            // current listing alone.
            IsNeedRefresh = true;

            FilesList = new List<File>();
            SelectedFile = new File();

            DirsList = new List<string>();
        

            this.Loaded += new RoutedEventHandler(FileBrowser_Loaded);
        }

        /// <summary>
        /// 页面的Loaded事件处理
        /// </summary>
        private void FileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsNeedRefresh)
            {
                return;
            }

            // Accent color used for enabled buttons and for the selected tile.
            SystemColor = (Color)Application.Current.Resources["PhoneAccentColor"];

            //注册事件
            this.iwBack.MouseDown -= new ImageWTMouseDownEventHandler(iwBack_MouseDown);
            this.iwBack.MouseUp -= new ImageWTMouseUpEventHandler(iwBack_MouseUp);
            this.iwForward.MouseDown -= new ImageWTMouseDownEventHandler(iwForward_MouseDown);
            this.iwForward.MouseUp -= new ImageWTMouseUpEventHandler(iwForward_MouseUp);
            // Handlers are removed before they are added, so a repeated Loaded does not attach
            // them twice.
            this.iwBack.MouseDown += new ImageWTMouseDownEventHandler(iwBack_MouseDown);
            this.iwBack.MouseUp += new ImageWTMouseUpEventHandler(iwBack_MouseUp);
            this.iwForward.MouseDown += new ImageWTMouseDownEventHandler(iwForward_MouseDown);
            this.iwForward.MouseUp += new ImageWTMouseUpEventHandler(iwForward_MouseUp);

            //设置按钮的路径以及状态
            this.tbDir.Text = "root";

            // Both buttons start disabled and gray because the view opens at the root.
            this.iwForward.IsEnabled = false;
            this.iwBack.IsEnabled = false;
            this.iwForward.Background = new SolidColorBrush(Colors.Gray);
            this.iwBack.Background = new SolidColorBrush(Colors.Gray);
            
            _isf = IsolatedStorageFile.GetUserStoreForApplication();

            ClearPanel();

            //如果获取文件成功,则进行UI操作.
            if (GetFiles(null))
            {
                AddFiles();
            }
        }

        void iwForward_MouseUp(object sender, ImageWTEventArgs e)
        { 
            ImageWT ssender = (ImageWT)sender;

            if (FilePath == string.Empty)
            {
                tbDir.Text = "root";
            }
            else
            {
                tbDir.Text = FilePath;
            }

            this.iwBack.IsEnabled = true;
            iwBack.Background = new SolidColorBrush(SystemColor);

            //满足向前的条件
            if (ClickCount >= DirsList.Count)
            {
                ssender.IsEnabled = false;
                ssender.Background = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                ssender.IsEnabled = true;
                ssender.Background = new SolidColorBrush(SystemColor);
            }
        }

        void iwForward_MouseDown(object sender, ImageWTEventArgs e)
        {
            ImageWT ssender = (ImageWT)sender;
            ssender.Background = new SolidColorBrush(Colors.Gray);
            // Depth grows by one before the reload, so DirectionList takes one more remembered
            // name; with ["a","b"], going from depth 1 to 2 loads "a/b/".
            ClickCount++;

            ClearPanel();

            //如果获取文件成功,则进行UI操作.
            if (GetFiles(DirectionList(ClickCount)))
            {
                AddFiles();
            }
        }

        /// <summary>
        /// 返回按钮的MouseUp事件处理
        /// </summary>
        void iwBack_MouseUp(object sender, ImageWTEventArgs e)
        {
            ImageWT ssender = (ImageWT)sender;

            //处理按钮的文本显示
            if (FilePath == null)
            {
                tbDir.Text = "root";
            }
            else
            {
                tbDir.Text = FilePath;
            }

            this.iwForward.IsEnabled = true;
            iwForward.Background = new SolidColorBrush(SystemColor);

            //满足向后的条件
            if (ClickCount <= 0)
            {
                ssender.IsEnabled = false;
                ssender.Background = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                ssender.IsEnabled = true;
                ssender.Background = new SolidColorBrush(SystemColor);
            }
        }

        /// <summary>
        /// 返回按钮的MouseDown事件处理
        /// </summary>
        void iwBack_MouseDown(object sender, ImageWTEventArgs e)
        {
            ImageWT ssender = (ImageWT)sender;
            ssender.Background = new SolidColorBrush(Colors.Gray);
            // Depth drops by one and the shorter path is reloaded, while DirsList keeps the deeper
            // names for Forward.
            ClickCount--;

            ClearPanel();

            //如果获取文件成功,则进行UI操作.
            if (GetFiles(DirectionList(ClickCount)))
            {
                AddFiles();
            }
        }

        /// <summary>
        /// 在位置显示的容器中添加文件
        /// </summary>
        private void AddFiles()
        {
            if (FilesList.Count == 0)
            {
                return;
            }

            //创建wrap面板中的子节点
            foreach (File fl in FilesList)
            {
                ImageWT img = new ImageWT();
                img.Width = 100;
                img.Height = 100;
                img.Margin = new Thickness(5);

                // The tile icon follows the entry type, and Reserved carries the FileType so
                // listener_Tap can tell folders from files.
                if (fl.Type == FileType.File)
                {
                    img.ImageUri = new Uri("/Assets/docs.png", UriKind.Relative);
                }
                else
                {
                    img.ImageUri = new Uri("/Assets/folder.png", UriKind.Relative);
                }
                img.Text = fl.Name;
                img.Reserved = fl.Type;

                Microsoft.Phone.Controls.GestureListener gListener = Microsoft.Phone.Controls.GestureService.GetGestureListener(img);
                gListener.Tap += new EventHandler<Microsoft.Phone.Controls.GestureEventArgs>(listener_Tap);

                //将自己定义的控件添加到面版中显示
                this.wpFiles.Children.Add(img);
            }
        }

        /// <summary>
        /// 文件选择的触发事件
        /// </summary>
        void listener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
  
            //将作为图片的文件保持起来
            ImageWT selectimage = (ImageWT)sender;
            SelectedFile.Name = selectimage.Text;
            // Path is the folder currently shown (null at the root, otherwise something like
            // "a/"), and Name is the tapped entry.
            SelectedFile.Path = FilePath;
            SelectedFile.Type = (FileType)selectimage.Reserved;

            //判断是否为文件夹时,则进行跳转
            if (SelectedFile.Type == FileType.Direction)
            {
                //调用文件浏览器的方法跳转文件夹
                ClearPanel();

                //设置自己的文件夹列表
                SetDirectionList(SelectedFile.Name);

                //进入跳转目录,
                ClickCount++;
         
                
                // SetDirectionList ran before ClickCount grew, so it wrote the tapped name at the
                // old depth; at the root with an empty history, tapping "a" appends it, and depth
                // 1 then loads "a/".
                if (GetFiles(DirectionList(ClickCount)))
                {
                    AddFiles();
                }
                // The label drops the trailing slash, so "a/b/" shows as "a/b".
                tbDir.Text = this.FilePath.TrimEnd('/');
              
                this.iwBack.IsEnabled = true;
                iwBack.Background = new SolidColorBrush(SystemColor);

                // Forward stays enabled when the tapped name matched the remembered one and deeper
                // names remain.
                if (ClickCount < DirsList.Count)
                {
                    this.iwForward.IsEnabled = true;
                    iwForward.Background = new SolidColorBrush(SystemColor);
                }
                else
                {
                    this.iwForward.IsEnabled = false;
                    iwForward.Background = new SolidColorBrush(Colors.Gray);
                }
                // Folder taps return here, so SelectChanged is raised only for files.
                return;
            }
            else
            {
               //c处理界面效果,当面文件被选择的时候
                ChangeSelectedColor(selectimage, false);
                // The tapped tile takes the accent color and the previously selected tile, if any,
                // goes back to transparent; oldImage then tracks the new tile.
                if (oldImage != null)
                {
                    ChangeSelectedColor(oldImage, true);
                    oldImage = null;
                }

                this.oldImage = selectimage;
            }

            //进行时间触发
            if (SelectChanged != null)
            {
                FileBrowserEventArg arg = new FileBrowserEventArg();
                arg.Result = SelectedFile;
                SelectChanged(this, arg);
            }
        }

        /// <summary>
        /// 初始化方法 : 初始化位于某一路径的所有文件
        /// </summary>
        private bool GetFiles(string path)
        {
            // FilePath is set before listing, so it holds the requested path even when listing
            // fails.
            FilePath = path;

            // Any exception makes the result false, and callers then skip AddFiles; entries added
            // before the failure stay in FilesList until the next ClearPanel.
            try
            {
                //path为null代表获取root目录的所有文件以及文件夹
                if (path == null)
                {
                    // Root folders get no Path, unlike subfolder and file entries.
                    string[] dirs = _isf.GetDirectoryNames();
                    foreach (string dir in dirs)
                    {
                        File fl = new File();
                        fl.Name = dir;
                        fl.Type = FileType.Direction;
                        FilesList.Add(fl);
                    }
                }
                else if (_isf.DirectoryExists(path))
                {
                    //获取其文件夹列表
                    string[] dirs = _isf.GetDirectoryNames(System.IO.Path.Combine(path, "*"));
                    foreach (string dir in dirs)
                    {
                        File fl = new File();
                        fl.Name = dir;
                        fl.Type = FileType.Direction;
                        fl.Path = path;
                        FilesList.Add(fl);
                    }

                    //先记录文件夹,在记录文件.....
                }

                //获取其文件列表
                GetDocs(FilePath);
            }
            catch
            {
                return false;
            }
          
            return true;
        }

        /// <summary>
        /// Appends the files of path (the root when null) after the folders GetFiles already added,
        /// so tiles list folders first.
        /// </summary>
        private void GetDocs(string path)
        {
            string[] doces;
            if (path == null)
            {
                doces = _isf.GetFileNames();
            }
            else
            {
                doces = _isf.GetFileNames(System.IO.Path.Combine(path, "*"));
            }
            foreach (string doc in doces)
            {
                File fl = new File();
                fl.Name = doc;
                fl.Type = FileType.File;
                fl.Path = path;
                FilesList.Add(fl);
            }
        }

        /// <summary>
        /// 清空界面
        /// </summary>
        private void ClearPanel()
        {
            // Both the data list and the tiles are emptied; callers run this before GetFiles,
            // which only appends.
            this.FilesList.Clear();
            this.wpFiles.Children.Clear();
        }

        /// <summary>
        /// 设置文件夹的列表
        /// </summary>
        private void SetDirectionList(string dir)
        {
            if (dir != string.Empty || dir != null)
            {
                //插入
                if (DirsList.Count <= ClickCount)
                {
                    // Depth ClickCount has no name yet, so the tapped one is appended.
                    DirsList.Add(dir);
                    return;
                }
                
                //取代
                if (DirsList.ElementAt(ClickCount) != dir)
                {
                    // A different name at this depth drops it and all deeper names before the new
                    // one is inserted; with ["a","b"] at depth 0, tapping "c" gives ["c"], while
                    // tapping "a" keeps ["a","b"] as forward history.
                    DirsList.RemoveRange(ClickCount, DirsList.Count - ClickCount);
                    DirsList.Insert(ClickCount, dir);
                }
            }
        }

        /// <summary>
        /// 根据文件标记获取去向目录
        /// </summary>
        private string DirectionList(int count)
        {
            // An empty history or a negative ClickCount gives null, which GetFiles reads as the
            // root.
            if (DirsList.Count == 0)
            {
                return null;
            }

            if (ClickCount < 0)
            {
                return null;
            }

            // Starting from null makes count 0 return null too; otherwise each of the first count
            // names is followed by "/", so ["a","b","c"] with count 2 gives "a/b/".
            string dir = null;
            for (int i = 0; i < count; i++)
            {
                dir += DirsList[i];
                dir += "/";
            }
            return dir;
        }

        /// <summary>
        /// 选择文件的时候改变文件的背景
        /// </summary>
        private void ChangeSelectedColor(ImageWT selectimage, bool isOldState)
        {
            // A true isOldState clears the highlight; false paints the accent color read in
            // Loaded.
            if (!isOldState)
            {
                selectimage.Background = new SolidColorBrush(SystemColor);
            }
            else
            {
                selectimage.Background = new SolidColorBrush(Colors.Transparent);
            }
        } 
    }
}
