/*
 * Hosts two native windows, a folder tree and a file list, inside WPF through HwndHost subclasses,
 * and gathers them under a manager that owns a native option block. Each host allocates a native
 * creation block in its constructor, builds its window from that block when WPF asks for one, and
 * on dispose destroys the window and then frees the block. Layout flows outward: WPF reports a new
 * bounding box to a host, the host passes it to its attached update handler, and the manager
 * forwards it to the native move calls. Selections flow inward: the manager turns native wide
 * strings into managed strings and sets host properties, which raise events. Native error codes
 * are mapped to ErrorId values and thrown as a FacadeException through a handler held in a static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace Qualeno.FileSelect
{
    /// <summary>
    /// Event data carrying one file name. The list host uses it for both its selection event and
    /// its double-click event. Dispose has nothing to release.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs, IDisposable
    {
        public SelectionChangedEventArgs(string SelectedItem)
        {
            this.m_StrFilename = SelectedItem;
        }
        string m_StrFilename;

        public string SelectedItem
        {
            get
            {
                return m_StrFilename;
            }
        }


        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        #region public void Dispose()

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }


    /// <summary>
    /// WPF element that hosts the native file list window. The constructor prepares a native
    /// creation block, BuildWindowCore creates the window from it under the WPF parent, and
    /// disposal destroys the window and frees the block. Setting SelectedItem or DoubleClickItem
    /// raises the matching event. Layout changes are passed to the single attached
    /// IWindowListUpdate.
    /// </summary>
    public class CFileList : HwndHost
    {
        private const uint GW_CHILD = 5u;

        /// <summary>
        /// Native creation block owned by this host. It is null when allocation or initialisation
        /// failed and after disposal, and C_FFinalize checks for that before freeing it.
        /// </summary>
        unsafe private CCreateWindow* m_ListWindowCreate;
        /// <summary>
        /// Handle of the created native window. It stays null if BuildWindowCore fails and is reset
        /// to null once the window is destroyed.
        /// </summary>
        unsafe HWND__* m_hWnd;
        string m_SelectedItem;
        SelectionChangedEventHandler m_handler;
        string m_DoubleClickItem;
        DoubleClickEventHandler m_hDoubleClick;
        /// <summary>
        /// Single receiver of position changes. AttachWindowHandler replaces it, and while it is
        /// null, moves are not forwarded.
        /// </summary>
        IWindowListUpdate m_pWindowUpdate;

        public unsafe  CFileList()
        {
            this.m_ListWindowCreate = null;
            this.m_hWnd = null;
            this.m_SelectedItem = String.Empty;
            this.m_DoubleClickItem = String.Empty;
            this.m_pWindowUpdate = null;
            try
            {
                // If InitCreateWindow throws, the inner handler deletes the raw block and the
                // field stays null, so a later C_FFinalize will not free it a second time. The
                // outer handler disposes the HwndHost base before the exception leaves the
                // constructor.
                CCreateWindow* pCreate = (CCreateWindow*)Module1.@new(12u);
                try
                {
                    // A failed allocation (null) leaves the field null rather than calling
                    // InitCreateWindow on it. Otherwise the field takes whatever pointer
                    // InitCreateWindow returns.
                    this.m_ListWindowCreate = (pCreate != null) ? Module1.InitCreateWindow(pCreate) : null;
                }
                catch
                {
                    Module1.delete(pCreate);
                    throw;
                }
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        #region FFinalize('CFileList')
        private  void FFinalize()
        {
            C_FFinalize();
        }

        /// <summary>
        /// Frees native resources in a fixed order: the window first, then the creation block it
        /// was built from, with ReleaseCreateWindow called before delete. Each field is set to null
        /// after freeing, so a second call does nothing.
        /// </summary>
        private unsafe  void C_FFinalize()
        {
            HWND__* hWnd = this.m_hWnd;
            if (hWnd != null)
            {
                Module1.DestroyWindow(hWnd);
                this.m_hWnd = null;
            }
            CCreateWindow* pCreate = this.m_ListWindowCreate;
            if (pCreate != null)
            {
                Module1.ReleaseCreateWindow(pCreate);
                Module1.delete(pCreate);
                this.m_ListWindowCreate = null;
            }
        }

        #endregion

        public string SelectedItem
        {
            //プロパティSelectedItem、型System::String[ms]、アクセス修飾子public
            get
            {
                return m_SelectedItem;
            }

            // Every assignment raises SelectionChanged, even when the value equals the current
            // one. The field is updated before handlers run, so a handler reading SelectedItem
            // sees the new value.
            set
            {
                m_SelectedItem = value;
                raise_SelectionChanged(this, new SelectionChangedEventArgs(value));
            }
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add
            {
                // Delegate.Combine treats a null current value as empty, so the first subscriber
                // becomes the whole list. Remove leaves the list unchanged when the handler is not
                // in it and yields null when the last one goes.
                m_handler = (SelectionChangedEventHandler)System.Delegate.Combine(m_handler, value);
            }
            remove
            {
                m_handler = (SelectionChangedEventHandler)System.Delegate.Remove(m_handler, value);
            }
        }

        /// <summary>
        /// Public, so code outside the host can raise the event too. With no subscribers (a null
        /// delegate) it returns without doing anything.
        /// </summary>
        public void raise_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != m_handler)
            {
                m_handler(sender, e);
            }
        }

        public string DoubleClickItem
        {
            //プロパティDoubleClickItem、型System::String[ms]、アクセス修飾子public
            get
            {
                return m_DoubleClickItem;
            }

            // Same pattern as SelectedItem: store the value, then raise DoubleClickChanged with a
            // SelectionChangedEventArgs carrying the path.
            set
            {
                m_DoubleClickItem = value;
                raise_DoubleClickChanged(this, new SelectionChangedEventArgs(value));
            }
        }

        public event DoubleClickEventHandler DoubleClickChanged
        {
            add
            {
                m_hDoubleClick = (DoubleClickEventHandler)System.Delegate.Combine(m_hDoubleClick, value);
            }
            remove
            {
                m_hDoubleClick = (DoubleClickEventHandler)System.Delegate.Remove(m_hDoubleClick, value);
            }
        }

        public void raise_DoubleClickChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != m_hDoubleClick)
            {
                m_hDoubleClick(sender, e);
            }
        }

        #region GetFileListHwnd('CFileList')
        /// <summary>
        /// Returns the raw handle from the last successful BuildWindowCore. It is null before that,
        /// after a failed build, and after disposal.
        /// </summary>
        public unsafe HWND__* GetFileListHwnd()
        {

            return this.m_hWnd;
        }
        #endregion

        #region AttachWindowHandler('CFileList')
        /// <summary>
        /// A null argument is ignored and keeps any handler already attached. A non-null one
        /// replaces the previous one, so only one receiver exists at a time.
        /// </summary>
        public void AttachWindowHandler(IWindowListUpdate pWindow)
        {
            if (pWindow != null)
            {
                this.m_pWindowUpdate = pWindow;
                return;
            }
        }
        #endregion
        /// <summary>
        /// A nonzero result from CreateHostWindow is treated as failure: the returned HandleRef
        /// carries IntPtr.Zero and m_hWnd is left unchanged. On success the native handle is both
        /// returned to WPF and cached for focus handling and disposal.
        /// </summary>
        protected unsafe override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HandleRef hwndResult = new HandleRef(this, System.IntPtr.Zero);
            //引数用変数宣言
            HWND__* pHandle = (HWND__*)hwndParent.Handle.ToPointer();

            if (0 != Module1.CreateHostWindow(m_ListWindowCreate, pHandle))
            {
                return hwndResult;
            }

            HWND__* hWndCreated = Module1.GetHostWindow(m_ListWindowCreate);
            hwndResult = new HandleRef(this, new IntPtr(hWndCreated));
            this.m_hWnd = hWndCreated;
            return hwndResult;


        }

        /// <summary>
        /// Destroys the handle WPF passes in, which is the one BuildWindowCore returned.
        /// </summary>
        protected unsafe override void DestroyWindowCore(HandleRef hwnd)
        {
            Module1.DestroyWindow((HWND__*)hwnd.Handle.ToPointer());
        }

        /// <summary>
        /// The rect goes by ref to the handler before the base call, so any change the handler
        /// makes to it is what the base class then applies.
        /// </summary>
        protected override void OnWindowPositionChanged(System.Windows.Rect rcBoundingBox)
        {
            // 新しい位置を送る
            this.Fire_WindowChange(ref rcBoundingBox);
            // 子の位置を変更
            base.OnWindowPositionChanged(rcBoundingBox);
        }




        #region WndProc('CFileList')
        /// <summary>
        /// Message 7 is WM_SETFOCUS. The list's focus target sits two levels down: GetWindow with
        /// GW_CHILD is applied twice, giving the first child of m_hWnd's first child. The message
        /// is still passed to the base afterwards, so default handling continues.
        /// </summary>
        protected unsafe override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // フォーカスを渡す
            if (msg == 7)
            {
                Module1.SetFocus(Module1.GetWindow(Module1.GetWindow(m_hWnd, GW_CHILD), GW_CHILD));
            }

            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }
        #endregion

        /// <summary>
        /// Does nothing when no IWindowListUpdate is attached.
        /// </summary>
        void Fire_WindowChange(ref System.Windows.Rect rcBound)
        {
            if (null != this.m_pWindowUpdate)
            {
                this.m_pWindowUpdate.OnWindowListPositionChanged(ref rcBound);
            }
        }

        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool e)
        {
            // Both branches run native cleanup first and reach the base Dispose through finally
            // with the same disposing flag. The base is therefore disposed even if freeing the
            // native side throws.
            if (e)
            {
                try
                {
                    this.FFinalize();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.C_FFinalize();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// Pairs a tree entry's name with an icon handle, both as given by the caller. The handle is
    /// only stored; Dispose releases nothing.
    /// </summary>
    public class TreeItem : IDisposable
    {
        public TreeItem(string SelectedItem, IntPtr SelectedIcon)
        {
            this.m_StrFilename = SelectedItem;
            this.m_SelectedIcon = SelectedIcon;

        }
        string m_StrFilename;
        IntPtr m_SelectedIcon;

        public string SelectedItem
        {
            get
            {
                return m_StrFilename;
            }
        }

        public IntPtr SelectedIcon
        {
            get
            {
                return m_SelectedIcon;
            }
        }

        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        #region public void Dispose()

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Event data for tree selections, wrapping a TreeItem. It is null when the tree host's
    /// SelectedItem is set to null.
    /// </summary>
    public class SelectionChangedEventArgsTree : EventArgs, IDisposable
    {
        public SelectionChangedEventArgsTree(TreeItem SelectedItem)
        {
            this.m_SelectedItem = SelectedItem;
        }
        TreeItem m_SelectedItem;

        public TreeItem SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
        }


        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        #region public void Dispose()

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Tree counterpart of CFileList with the same lifetime: creation block in the constructor,
    /// window in BuildWindowCore, and window then block freed on dispose. It differs in three ways:
    /// it marks the creation block as a tree before building, it focuses the first child directly,
    /// and its selection event carries a TreeItem.
    /// </summary>
    public class CFileTree : HwndHost
    {
        private const uint GW_CHILD = 5u;

        unsafe private CCreateWindow* m_TreeWindowCreate;
        unsafe HWND__* m_hWnd;
        IWindowTreeUpdate m_pWindowUpdate;
        /// <summary>
        /// Starts as null, so SelectedItem returns null until a value is set.
        /// </summary>
        TreeItem m_SelectedItem;
        TreeSelectionChangedEventHandler m_handler;

        public unsafe CFileTree()
        {
            this.m_TreeWindowCreate = null;
            this.m_hWnd = null;
            this.m_pWindowUpdate = null;
            this.m_SelectedItem = null;
            try
            {
                // Same two-level cleanup as CFileList. The inner catch deletes a block whose
                // initialisation threw, and the outer one disposes the base before rethrowing.
                CCreateWindow* pCreate = (CCreateWindow*)Module1.@new(12u);
                try
                {
                    this.m_TreeWindowCreate = (pCreate != null) ? Module1.InitCreateWindow(pCreate) : null;
                }
                catch
                {
                    Module1.delete(pCreate);
                    throw;
                }
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        #region FFinalize('CFileTree')
        private void FFinalize()
        {
            C_FFinalize();
        }

        /// <summary>
        /// The window is destroyed before the creation block is released and deleted. Fields are
        /// nulled, so repeated calls do nothing.
        /// </summary>
        private unsafe void C_FFinalize()
        {
            HWND__* hWnd = this.m_hWnd;
            if (hWnd != null)
            {
                Module1.DestroyWindow(hWnd);
                this.m_hWnd = null;
            }
            CCreateWindow* pCreate = this.m_TreeWindowCreate;
            if (pCreate != null)
            {
                Module1.ReleaseCreateWindow(pCreate);
                Module1.delete(pCreate);
                this.m_TreeWindowCreate = null;
            }
        }

        #endregion

        public TreeItem SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }

            // Stores the value, then raises SelectionChanged on every assignment, including null.
            set
            {
                m_SelectedItem = value;
                raise_SelectionChanged(this, new SelectionChangedEventArgsTree(value));
            }
        }

        public event TreeSelectionChangedEventHandler SelectionChanged
        {
            add
            {
                m_handler = (TreeSelectionChangedEventHandler)System.Delegate.Combine(m_handler, value);
            }
            remove
            {
                m_handler = (TreeSelectionChangedEventHandler)System.Delegate.Remove(m_handler, value);
            }
        }

        public void raise_SelectionChanged(object sender, SelectionChangedEventArgsTree e)
        {
            if (null != m_handler)
            {
                m_handler(sender, e);
            }
        }
        #region GetFileTreeHwnd('CFileTree')
        public unsafe HWND__* GetFileTreeHwnd()
        {

            return this.m_hWnd;
        }
        #endregion

        protected unsafe override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HandleRef hwndResult = new HandleRef(this, System.IntPtr.Zero);
            //引数用変数宣言
            HWND__* pHandle = (HWND__*)hwndParent.Handle.ToPointer();
            // SetTree is called with true before CreateHostWindow, so the block is configured
            // before the native window is built from it. CFileList makes no such call.
            Module1.SetTree(m_TreeWindowCreate, true);
            // Nonzero means failure: IntPtr.Zero is returned and m_hWnd is left as it was.
            if (0 != Module1.CreateHostWindow(m_TreeWindowCreate, pHandle))
            {
                return hwndResult;
            }
            HWND__* hWndCreated = Module1.GetHostWindow(m_TreeWindowCreate);
            hwndResult = new HandleRef(this, new IntPtr(hWndCreated));
            this.m_hWnd = hWndCreated;
            return hwndResult;


        }

        protected unsafe override void DestroyWindowCore(HandleRef hwnd)
        {
            Module1.DestroyWindow((HWND__*)hwnd.Handle.ToPointer());
        }

        protected override void OnWindowPositionChanged(System.Windows.Rect rcBoundingBox)
        {
            // 新しい位置を送る
            this.Fire_WindowChange(ref rcBoundingBox);
            // 子の位置を変更
            base.OnWindowPositionChanged(rcBoundingBox);
        }

        #region WndProc('CFileTree')
        /// <summary>
        /// On WM_SETFOCUS (7), focus moves to the first child of m_hWnd, one level down, unlike the
        /// list host, which goes two levels.
        /// </summary>
        protected unsafe override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // フォーカスを渡す
            if (msg == 7)
            {
                Module1.SetFocus(Module1.GetWindow(m_hWnd, GW_CHILD));
            }

            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }
        #endregion

        /// <summary>
        /// Null is ignored; a non-null handler replaces the previous one.
        /// </summary>
        public void AttachWindowHandler(IWindowTreeUpdate pWindow)
        {
            if (pWindow != null)
            {
                this.m_pWindowUpdate = pWindow;
                return;
            }
        }

        void Fire_WindowChange(ref System.Windows.Rect rcBound)
        {
            if (null != this.m_pWindowUpdate)
            {
                this.m_pWindowUpdate.OnWindowTreePositionChanged(ref rcBound);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool e)
        {
            // Runs native cleanup, then the base Dispose in a finally with the same flag, so the
            // base is disposed even if native cleanup throws.
            if (e)
            {
                try
                {
                    this.FFinalize();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.C_FFinalize();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    public sealed partial class CFileOpenManager : ICFileOpenManager, IFileOpenManagerUpdate, IWindowTreeUpdate, IWindowListUpdate, IDisposable
    {
        /// <summary>
        /// The constructor creates both hosts, and FileTree and FileList expose them for placement
        /// in a WPF layout.
        /// </summary>
        private CFileTree m_FileTree;
        private CFileList m_FileList;

        /// <summary>
        /// Native option block used by search and by the move calls. It is null if allocation
        /// fails, and the move handlers check for that before using it.
        /// </summary>
        unsafe private CFileSelectOpetion* m_pFileSelectOpetion;
        unsafe private HWND__* m_TreeHwnd;
        unsafe private HWND__* m_ListHwnd;

        /// <summary>
        /// The error handler and its shared event data live in GlobalObjects, so only the first
        /// manager creates them and subscribes its OnErrorRaise; later managers reuse them without
        /// subscribing. If InitOption throws, the raw option block is deleted and the exception
        /// leaves the constructor before either host is created.
        /// </summary>
        public unsafe CFileOpenManager()
        {
            this.m_FileTree = null;
            this.m_FileList = null;
            this.m_pFileSelectOpetion = null;
            //エラー通知オブジェクト生成
            if (null == GlobalObjects.g_ErrorNotifyHandler)
            {
                GlobalObjects.g_ErrorNotifyHandler = new ErrorNotifyHandler();
                GlobalObjects.g_ErrorNotifyHandler.OnErrorHandler += new ErrorHandler(OnErrorRaise);
                GlobalObjects.g_ErrorParam = new ErrorEventArgs();
            }
            CFileSelectOpetion* pOption = (CFileSelectOpetion*)Module1.@new(68u);
            try
            {
                this.m_pFileSelectOpetion = (pOption != null) ? Module1.InitOption(pOption) : null;
            }
            catch
            {
                Module1.delete(pOption);
                throw;
            }

            // ファイルツリー生成
            m_FileTree = new CFileTree();

            // ファイルリスト生成
            m_FileList = new CFileList();
        }

        public CFileTree FileTree
        {
            get
            {
                return this.m_FileTree;
            }
        }

        public CFileList FileList
        {
            get
            {
                return this.m_FileList;
            }
        }

        /* as '検索' */
        public unsafe void SearchFile()
        {
            // The result of the native search is handed to Fire_Error.
            Fire_Error(Module1.SearchFile(this.m_pFileSelectOpetion));
        }

        /// <summary>
        /// Converts the native wide string to a managed string and sets it on the list host, which
        /// raises SelectionChanged. Nothing happens while the list host is null. For example, a
        /// capacity of 7 reads the inline buffer, while 15 reads m_pText. new String(char*) copies
        /// up to the first null character.
        /// </summary>
        unsafe public void OnChangeSelectedItemList(std.wstring* strSelectedItem)
        {
            //null チェック
            if (m_FileList != null)
            {
                // A capacity of 8 or more means the text sits in a heap buffer, otherwise the
                // characters are stored inline at the start of the object.
                char* pText;
                if (8u <= strSelectedItem->m_nCapacity)
                {
                    pText = strSelectedItem->m_pText;
                }
                else
                {
                    pText = strSelectedItem->m_Buf;
                }
                m_FileList.SelectedItem = new System.String(pText);
            }
        }

        /// <summary>
        /// Double-click counterpart: the converted path goes to DoubleClickItem, which raises
        /// DoubleClickChanged.
        /// </summary>
        unsafe public void OnDoubleClickItemList(std.wstring* strSelectedItem)
        {
            //null チェック
            if (m_FileList != null)
            {
                // Same rule as the selection callback: a heap buffer when the capacity is 8 or
                // more, inline text below 8.
                char* pText;
                if (8u <= strSelectedItem->m_nCapacity)
                {
                    pText = strSelectedItem->m_pText;
                }
                else
                {
                    pText = strSelectedItem->m_Buf;
                }
                m_FileList.DoubleClickItem = new System.String(pText);
            }
        }

        /// <summary>
        /// Forwards the list's new bounds to the native side with MoveList. The call is skipped
        /// while the option block is null.
        /// </summary>
        public unsafe void OnWindowListPositionChanged(ref System.Windows.Rect rcList)
        {
            CFileSelectOpetion* pOption = this.m_pFileSelectOpetion;
            if (pOption != null)
            {
                Module1.MoveList(pOption, ref rcList);
            }
        }


        /// <summary>
        /// Same for the tree bounds, via MoveTree.
        /// </summary>
        public unsafe void OnWindowTreePositionChanged(ref System.Windows.Rect rcTree)
        {
            CFileSelectOpetion* pOption = this.m_pFileSelectOpetion;
            if (pOption != null)
            {
                Module1.MoveTree(pOption, ref rcTree);
            }
        }

        /* エラー通知 */
        private void OnErrorRaise(object sender, IErrorEventArgs Param)
        {
        }

        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool e)
        {
            // Both branches call C_FFinalize, so native release does not depend on the disposing
            // flag.
            if (e)
            {
                this.C_FFinalize();
            }
            else
            {
                this.C_FFinalize();
            }
        }

        #region public void Dispose()
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Opens one music file through a native shell proxy in its constructor and reads properties
    /// from it until disposed.
    /// </summary>
    public class CMusicInfo : IDisposable
    {
        unsafe private CShellProxy* m_pShellProxy;
        string m_StrFilename;

        public unsafe CMusicInfo(string filename)
        {
            this.m_StrFilename = filename;
            this.m_pShellProxy = null;
            // The constructor does not rethrow when opening fails. Callers learn about the failure
            // only through GetProperty returning empty strings.
            CShellProxy* pShellProxy = (CShellProxy*)Module1.@new(8u);
            try
            {
                this.m_pShellProxy = Module1.OpenMusicFile(pShellProxy, m_StrFilename);
            }
            catch
            {
                // A file that can't be opened leaves the proxy null.
                Module1.delete(pShellProxy);
            }
        }

        private void FFinalize()
        {
            C_FFinalize();
        }

        /// <summary>
        /// Closes the file before deleting the proxy, then nulls the field so a second call does
        /// nothing.
        /// </summary>
        private unsafe void C_FFinalize()
        {
            CShellProxy* pShellProxy = this.m_pShellProxy;
            if (pShellProxy != null)
            {
                Module1.CloseMusicFile(pShellProxy);
                Module1.delete(pShellProxy);
                this.m_pShellProxy = null;
            }
        }

        /// <summary>
        /// With no open proxy it returns String.Empty for every property ID instead of throwing.
        /// Otherwise the object comes from GetMusicProperty.
        /// </summary>
        public unsafe object GetProperty(MusicInfoPropertyID propertyID)
        {
            CShellProxy* pShellProxy = this.m_pShellProxy;
            if (pShellProxy != null)
            {
                return Module1.GetMusicProperty(pShellProxy, propertyID);
            }
            return String.Empty;
        }

        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool e)
        {
            // Both branches end in C_FFinalize; FFinalize only forwards to it.
            if (e)
            {
                this.FFinalize();
            }
            else
            {
                this.C_FFinalize();
            }
        }

        #region public void Dispose()
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }

    //DLL 側の操作用
    public interface IWindowListUpdate
    {
        /// <summary>
        /// Receives the list host's new bounding box by ref before the host applies it.
        /// CFileOpenManager implements it by moving the native list.
        /// </summary>
        void OnWindowListPositionChanged(ref System.Windows.Rect rcWindow);
    }

    //DLL 側の操作用
    public interface IFileOpenManagerUpdate
    {
        /* as 選択エントリーの変更 */
        unsafe void OnChangeSelectedItemList(std.wstring* strSelectedItem);
    }

    // フレームワーク側の操作用
    public interface ICFileOpenManager
    {
        /// <summary>
        /// The manager's members used by the framework side: access to both hosts, searching,
        /// directory and filter changes, loading, folder selection, and the tree background.
        /// </summary>
        CFileTree FileTree
        {
            get;
        }
        CFileList FileList
        {
            get;
        }

        /* as 検索 */
        void SearchFile();
        void ChangeDirectory(System.IntPtr pidl);
        void ChangeDirectory(System.String path);
        /* as フィルターの更新 */
        void ChangeFileFilter(System.String flterString);
        void LoadFileOpenManager(System.String initDirectory, System.String initFilterString);
        /* as フォルダを選択 */
        void SelectFolder();
        void SetTreeBackground(System.ValueType color);
    }

    /// <summary>
    /// Signature of the list's selection event. DoubleClickEventHandler has the same shape and the
    /// same argument type.
    /// </summary>
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public delegate void TreeSelectionChangedEventHandler(object sender, SelectionChangedEventArgsTree e);

    public delegate void DoubleClickEventHandler(object sender, SelectionChangedEventArgs e);


    /* エラー通知 */
    public delegate void ErrorHandler(object sender, IErrorEventArgs param);

    /// <summary>
    /// Mutable error data: a numeric error code, an object ID and a message text.
    /// ErrorNotifyHandler writes What through a cast to this class.
    /// </summary>
    class ErrorEventArgs : EventArgs, IErrorEventArgs, IDisposable
    {
        public ErrorEventArgs()
        {
        }

        uint m_ErrorId;

        public virtual uint ErrorId
        {
            get
            {
                return m_ErrorId;
            }
            set
            {
                m_ErrorId = value;
            }
        }

        uint m_ObjectId;

        public uint ObjectId
        {
            get
            {
                return m_ObjectId;
            }

            set
            {
                m_ObjectId = value;
            }
        }

        string m_What;

        public virtual string What
        {
            get
            {
                return m_What;
            }
            set
            {
                m_What = value;
            }
        }

        #region IDisposable メンバー
        protected virtual void Dispose(bool disposing)
        {
        }

        #region public void Dispose()
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Read-only view of error data; ObjectId is not part of it.
    /// </summary>
    public interface IErrorEventArgs
    {
        uint ErrorId
        {
            get;
        }
        String What
        {
            get;
        }
    }

    public interface IErrorNotifyHandler
    {
        event ErrorHandler OnErrorHandler;
    }

    /// <summary>
    /// Maps native error codes to ErrorId values and reports them by throwing a FacadeException.
    /// </summary>
    class ErrorNotifyHandler : IErrorNotifyHandler, IDisposable
    {
        /// <summary>
        /// One exception object is reused for every report. Each raise overwrites ErrorID and Param
        /// on the instance thrown earlier, so code that keeps a caught FacadeException sees later
        /// values.
        /// </summary>
        readonly FacadeException m_Except = new FacadeException();

        public ErrorNotifyHandler()
        {
        }

        private event ErrorHandler m_OnErrorHandler;

        public virtual event ErrorHandler OnErrorHandler
        {
            add
            {
                m_OnErrorHandler += value;
            }
            remove
            {
                m_OnErrorHandler -= value;
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call does not lead to invoking null.
        /// </summary>
        protected void raise_m_OnErrorHandler(object sender, IErrorEventArgs param)
        {
            ErrorHandler handler = m_OnErrorHandler;
            if (handler != null)
            {
                handler(sender, param);
            }
        }

        /// <summary>
        /// Four specific codes get their own ErrorId and message. Any other code, including zero,
        /// falls to the default and becomes PB_MSG_UNEXPECTED_ERROR. Param must be an
        /// ErrorEventArgs, since What is set through a cast that throws InvalidCastException for
        /// other implementations. The method always ends by throwing m_Except and does not invoke
        /// subscribers. For example, 0x80044101 gives PB_MSG_FILE_FILTER_ERROR.
        /// </summary>
        public virtual void raise_OnErrorHandler(object Sender, IErrorEventArgs Param)
        {
            switch (Param.ErrorId)
            {
                case 0x80044100:                                 
                    m_Except.ErrorID = ErrorId.PB_MSG_SEARCH_FILE_ERROR; 
                    ((ErrorEventArgs)Param).What = "Failed to Open VepDB.";
                    break;
                case 0x80044101:
                    m_Except.ErrorID = ErrorId.PB_MSG_FILE_FILTER_ERROR;
                    ((ErrorEventArgs)Param).What = "Failed to Get Vep channel Data.";
                    break;
                case 0x80044102:
                    m_Except.ErrorID = ErrorId.PB_MSG_CHANGE_DIRECTORY_ERROR;
                    ((ErrorEventArgs)Param).What = "Failed to Connect Samurai.";
                    break;
                case 0x80044103:                                
                    m_Except.ErrorID = ErrorId.PB_MSG_LOAD_FILE_MANAGER_ERROR; 
                    ((ErrorEventArgs)Param).What = "Failed to Get data from Samurai.";
                    break;
                default:
                    m_Except.ErrorID = ErrorId.PB_MSG_UNEXPECTED_ERROR;
                    ((ErrorEventArgs)Param).What = "An unknown error occurred.";
                    break;
            }
            m_Except.Param = Param;
            throw m_Except;
        }

        #region IDisposable メンバー
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }

        #region public void Dispose()

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// All values are negative, running from -5 for the unexpected case up to -1 for search.
    /// </summary>
    public enum ErrorId
    {
        PB_MSG_UNEXPECTED_ERROR = -5,
        PB_MSG_LOAD_FILE_MANAGER_ERROR = -4,
        PB_MSG_CHANGE_DIRECTORY_ERROR = -3,
        PB_MSG_FILE_FILTER_ERROR = -2,
        PB_MSG_SEARCH_FILE_ERROR = -1
    }
    //cli 標準例外クラス
    public class FacadeException : System.Exception
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public FacadeException()
        {
            // A new exception starts with no Param and PB_MSG_UNEXPECTED_ERROR, and reports those
            // until the setters change them.
            m_Param = null;
            m_ErrorID = Qualeno.FileSelect.ErrorId.PB_MSG_UNEXPECTED_ERROR;
        }

        /* as 付加情報 */
        private IErrorEventArgs m_Param;
        /// <summary>
        /// 付加情報取得・設定
        /// </summary>
        public IErrorEventArgs Param
        {
            get { return m_Param; }
            set { m_Param = value; }
        }
        private ErrorId m_ErrorID;
        /// <summary>
        /// エラーID取得・設定
        /// </summary>
        public Qualeno.FileSelect.ErrorId ErrorID
        {
            get { return m_ErrorID; }
            set { m_ErrorID = value; }
        }
    }


}


namespace Qualeno.FileSelect
{
    /// <summary>
    /// Static slots shared by all managers. The first CFileOpenManager fills them, and nothing here
    /// resets them.
    /// </summary>
    internal class GlobalObjects
    {
        public GlobalObjects() { }

        static public ErrorNotifyHandler g_ErrorNotifyHandler = null;
        static public ErrorEventArgs    g_ErrorParam = null;
    }
}
