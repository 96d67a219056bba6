using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Qualeno.FileSelect
{
    /// <summary>
    /// A Win32 window; only its address is used.
    /// </summary>
    public struct HWND__
    {
        public int unused;
    }

    namespace std
    {
        /// <summary>
        /// The native wide string: its length at byte 16 and its capacity at byte 20; a capacity of
        /// 8 or more keeps the text in a heap buffer whose pointer is at byte 0, a smaller one keeps
        /// it inline from byte 0. The layout is the same on x86 and x64.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        public unsafe struct wstring
        {
            [FieldOffset(0)] public char* m_pText;
            [FieldOffset(0)] public fixed char m_Buf[8];
            [FieldOffset(16)] public uint m_nSize;
            [FieldOffset(20)] public uint m_nCapacity;
        }
    }

    /// <summary>
    /// Creates the host window of the tree or of the list: 12 bytes on x64, 8 on x86.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal unsafe struct CCreateWindow
    {
        public HWND__* m_hWnd;          // the host window, once created
        public int m_bTree;             // nonzero: the host holds the tree, else the list
    }

    /// <summary>
    /// The facade's native state: 56 bytes on x64, 32 on x86.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal unsafe struct CFileSelectOpetion
    {
        public HWND__* m_hTree;         // the SysTreeView32, once loaded
        public HWND__* m_hList;         // the SysListView32, once loaded
        public IntPtr m_hManager;       // GCHandle of the CFileOpenManager that the windows call back
        public char* m_pDirectory;      // the current folder
        public char* m_pFilter;         // the current filter
        public IntPtr m_hIcon;          // the icon last handed to CFileTree.SelectedItem
        public uint m_crTreeBk;         // the tree's background as a COLORREF; 0xFFFFFFFF: the system's
        public int m_bTreeUpdating;     // nonzero while the code itself changes the tree's items or selection
    }

    /// <summary>
    /// The tags of one music file, read with TagLibSharp.
    /// </summary>
    internal struct CShellProxy
    {
        public IntPtr m_hFile;          // GCHandle of the TagLib.File
    }

    public enum MusicInfoPropertyID
    {
        Title,
        Artist,
        Album,
        Duration
    }

    internal unsafe delegate IntPtr WNDPROC(HWND__* hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    internal unsafe struct WNDCLASSEXW
    {
        public uint cbSize, style;
        public IntPtr lpfnWndProc;
        public int cbClsExtra, cbWndExtra;
        public IntPtr hInstance, hIcon, hCursor, hbrBackground, lpszMenuName;
        public char* lpszClassName;
        public IntPtr hIconSm;
    }

    internal unsafe struct NMHDR
    {
        public HWND__* hwndFrom;
        public IntPtr idFrom;
        public int code;
    }

    internal unsafe struct TVITEMW
    {
        public uint mask;
        public IntPtr hItem;
        public uint state, stateMask;
        public char* pszText;
        public int cchTextMax, iImage, iSelectedImage, cChildren;
        public IntPtr lParam;
    }

    internal struct NMTREEVIEWW
    {
        public NMHDR hdr;
        public uint action;
        public TVITEMW itemOld, itemNew;
        public int ptDragX, ptDragY;
    }

    internal struct TVINSERTSTRUCTW
    {
        public IntPtr hParent, hInsertAfter;
        public TVITEMW item;
    }

    // NMLISTVIEW up to uChanged; NMITEMACTIVATE has its iItem at the same place.
    internal struct NMLISTVIEW
    {
        public NMHDR hdr;
        public int iItem, iSubItem;
        public uint uNewState, uOldState, uChanged;
    }

    internal unsafe struct LVITEMW
    {
        public uint mask;
        public int iItem, iSubItem;
        public uint state, stateMask;
        public char* pszText;
        public int cchTextMax, iImage;
        public IntPtr lParam;
        public int iIndent;
    }

    internal unsafe struct SHFILEINFOW
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        public fixed char szDisplayName[260];
        public fixed char szTypeName[80];
    }

    internal unsafe struct BROWSEINFOW
    {
        public HWND__* hwndOwner;
        public IntPtr pidlRoot;
        public char* pszDisplayName, lpszTitle;
        public uint ulFlags;
        public IntPtr lpfn, lParam;
        public int iImage;
    }

    /// <summary>
    /// The native half: the functions of the objects that the managed classes allocate with @new,
    /// each taking its object first, and the Win32 windows behind the tree and the list.
    /// </summary>
    internal static unsafe class Module1
    {
        const uint GW_CHILD = 5u, WM_NOTIFY = 0x004E, WM_NCDESTROY = 0x0082, MAX_PATH = 260u;
        const uint WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, WS_CLIPCHILDREN = 0x02000000, WS_TABSTOP = 0x00010000;
        const uint TVS_HASBUTTONS = 0x1, TVS_HASLINES = 0x2, TVS_LINESATROOT = 0x4, TVS_SHOWSELALWAYS = 0x20;
        const uint LVS_LIST = 0x3, LVS_SINGLESEL = 0x4, LVS_SHOWSELALWAYS = 0x8;
        const uint TVM_DELETEITEM = 0x1101, TVM_EXPAND = 0x1102, TVM_GETNEXTITEM = 0x110A;
        const uint TVM_SELECTITEM = 0x110B, TVM_SETBKCOLOR = 0x111D, TVM_INSERTITEMW = 0x1132, TVM_GETITEMW = 0x113E;
        const uint TVGN_ROOT = 0x0, TVGN_NEXT = 0x1, TVGN_CHILD = 0x4, TVGN_CARET = 0x9, TVE_EXPAND = 0x2;
        const uint TVIF_TEXT = 0x1, TVIF_PARAM = 0x4, TVIF_CHILDREN = 0x40;
        const int TVN_SELCHANGEDW = -451, TVN_ITEMEXPANDINGW = -454, TVN_DELETEITEMW = -458, LVN_ITEMCHANGED = -101, NM_DBLCLK = -3;
        const uint LVM_DELETEALLITEMS = 0x1009, LVM_INSERTITEMW = 0x104D, LVM_GETITEMTEXTW = 0x1073;
        const uint LVIF_TEXT = 0x1, LVIS_SELECTED = 0x2;
        const uint SHGFI_SMALLICON = 0x1, SHGFI_ICON = 0x100, BIF_RETURNONLYFSDIRS = 0x1;
        const string HostClass = "Qualeno.FileSelect.Host", OptionProp = "Qualeno.FileSelect.Option";
        static readonly IntPtr TVI_ROOT = new IntPtr(-0x10000), TVI_LAST = new IntPtr(-0xFFFE);
        // A filter's pattern holds no character that a Windows file name can't hold, but for * and ?.
        static readonly char[] s_InvalidPatternChars = "\"<>|:/\\".ToCharArray();
        // The host windows' procedure, kept alive as long as their class is registered.
        static readonly WNDPROC s_WndProc = HostWindowProc;
        static ushort s_HostAtom;

        internal static void* @new(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        internal static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        #region std.wstring
        internal static std.wstring* InitString(std.wstring* pStr, string text)
        {
            uint length = (uint)text.Length;
            pStr->m_nSize = length;
            pStr->m_nCapacity = (length < 8u) ? 7u : length;
            char* pText = (length < 8u) ? pStr->m_Buf : (pStr->m_pText = (char*)@new((length + 1u) * 2u));
            for (int i = 0; i < text.Length; i++)
            {
                pText[i] = text[i];
            }
            pText[length] = '\0';
            return pStr;
        }

        internal static void FreeString(std.wstring* pStr)
        {
            if (8u <= pStr->m_nCapacity)
            {
                delete(pStr->m_pText);
            }
        }
        #endregion

        #region CCreateWindow
        internal static CCreateWindow* InitCreateWindow(CCreateWindow* pCreate)
        {
            pCreate->m_hWnd = null;
            pCreate->m_bTree = 0;
            return pCreate;
        }

        internal static void ReleaseCreateWindow(CCreateWindow* pCreate)
        {
            if (pCreate->m_hWnd != null && IsWindow(pCreate->m_hWnd) != 0)
            {
                DestroyWindow(pCreate->m_hWnd);
            }
            pCreate->m_hWnd = null;
        }

        // A visible child window of the given class.
        static HWND__* CreateChildWindow(string className, uint style, HWND__* hWndParent)
        {
            return CreateWindowExW(0, className, "", WS_CHILD | WS_VISIBLE | style, 0, 0, 0, 0, hWndParent,
                IntPtr.Zero, Marshal.GetHINSTANCE(typeof(Module1).Module), IntPtr.Zero);
        }

        /// <summary>
        /// Creates the host window as a child of hWndParent, and in it the tree, or a window of the
        /// host's class that holds the list; 0 on success.
        /// </summary>
        internal static int CreateHostWindow(CCreateWindow* pCreate, HWND__* hWndParent)
        {
            if (s_HostAtom == 0)
            {
                int* pInit = stackalloc int[2];
                pInit[0] = 8;
                pInit[1] = 0x3;   // ICC_LISTVIEW_CLASSES | ICC_TREEVIEW_CLASSES
                InitCommonControlsEx(pInit);
                fixed (char* pName = HostClass)
                {
                    WNDCLASSEXW wc = new WNDCLASSEXW();
                    wc.cbSize = (uint)sizeof(WNDCLASSEXW);
                    wc.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(s_WndProc);
                    wc.hInstance = Marshal.GetHINSTANCE(typeof(Module1).Module);
                    wc.hbrBackground = new IntPtr(6);   // COLOR_WINDOW + 1
                    wc.lpszClassName = pName;
                    s_HostAtom = RegisterClassExW(&wc);
                }
                if (s_HostAtom == 0)
                {
                    return -1;
                }
            }
            bool bTree = pCreate->m_bTree != 0;
            HWND__* hWnd = CreateChildWindow(HostClass, WS_CLIPCHILDREN, hWndParent);
            HWND__* hParent = (bTree || hWnd == null) ? hWnd : CreateChildWindow(HostClass, WS_CLIPCHILDREN, hWnd);
            HWND__* hCtrl = (hParent == null) ? null : bTree
                ? CreateChildWindow("SysTreeView32", WS_TABSTOP | TVS_HASBUTTONS | TVS_HASLINES | TVS_LINESATROOT | TVS_SHOWSELALWAYS, hParent)
                : CreateChildWindow("SysListView32", WS_TABSTOP | LVS_LIST | LVS_SINGLESEL | LVS_SHOWSELALWAYS, hParent);
            if (hCtrl == null)
            {
                if (hWnd != null)
                {
                    DestroyWindow(hWnd);
                }
                return -1;
            }
            pCreate->m_hWnd = hWnd;
            return 0;
        }

        /// <summary>
        /// The host windows' procedure: the controls' WM_NOTIFY goes to the option object that the
        /// load set on the window. Nothing throws out of it: a failed change was already raised as a
        /// FacadeException, and ends here.
        /// </summary>
        static IntPtr HostWindowProc(HWND__* hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                if (msg == WM_NOTIFY)
                {
                    OnNotify((CFileSelectOpetion*)GetPropW(hWnd, OptionProp), (NMHDR*)lParam);
                }
                else if (msg == WM_NCDESTROY)
                {
                    RemovePropW(hWnd, OptionProp);
                }
            }
            catch (Exception)
            {
            }
            return DefWindowProcW(hWnd, msg, wParam, lParam);
        }

        internal static void SetTree(CCreateWindow* pCreate, bool bTree)
        {
            pCreate->m_bTree = bTree ? 1 : 0;
        }

        internal static HWND__* GetHostWindow(CCreateWindow* pCreate)
        {
            return pCreate->m_hWnd;
        }
        #endregion

        #region CFileSelectOpetion
        internal static CFileSelectOpetion* InitOption(CFileSelectOpetion* p)
        {
            *p = new CFileSelectOpetion();
            p->m_crTreeBk = 0xFFFFFFFF;
            return p;
        }

        internal static void ReleaseOption(CFileSelectOpetion* p)
        {
            // Windows that outlive the option no longer reach it.
            if (p->m_hTree != null)
            {
                RemovePropW(GetParent(p->m_hTree), OptionProp);
                RemovePropW(GetParent(p->m_hList), OptionProp);
            }
            if (p->m_hManager != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(p->m_hManager).Free();
            }
            if (p->m_hIcon != IntPtr.Zero)
            {
                DestroyIcon(p->m_hIcon);
            }
            ReplaceText(&p->m_pDirectory, null);
            ReplaceText(&p->m_pFilter, null);
        }

        /// <summary>
        /// Takes the controls of the hosted windows and the manager that they call back, fills the
        /// tree with the drives and makes the controls fill their hosts.
        /// </summary>
        internal static uint LoadOption(CFileSelectOpetion* p, HWND__* hTreeHost, HWND__* hListHost, CFileOpenManager manager)
        {
            if (hTreeHost == null || hListHost == null)
            {
                return 0x80044103;
            }
            p->m_hTree = GetWindow(hTreeHost, GW_CHILD);
            p->m_hList = GetWindow(GetWindow(hListHost, GW_CHILD), GW_CHILD);
            if (p->m_hManager == IntPtr.Zero)
            {
                p->m_hManager = GCHandle.ToIntPtr(GCHandle.Alloc(manager));
            }
            SetPropW(hTreeHost, OptionProp, (IntPtr)p);
            SetPropW(GetParent(p->m_hList), OptionProp, (IntPtr)p);
            SetTreeBackground(p, p->m_crTreeBk);
            p->m_bTreeUpdating = 1;
            try
            {
                SendMessageW(p->m_hTree, TVM_DELETEITEM, IntPtr.Zero, TVI_ROOT);
                InsertFolders(p, IntPtr.Zero, Directory.GetLogicalDrives());
            }
            finally
            {
                p->m_bTreeUpdating = 0;
            }
            int* pRect = stackalloc int[4];
            GetClientRect(hTreeHost, pRect);
            ResizeControl(p->m_hTree, 1, pRect[2], pRect[3]);
            GetClientRect(hListHost, pRect);
            ResizeControl(p->m_hList, 2, pRect[2], pRect[3]);
            return 0;
        }

        /// <summary>
        /// Makes path the current folder, selects it in the tree once loaded and refills the list.
        /// </summary>
        internal static uint ChangeDirectory(CFileSelectOpetion* p, string path)
        {
            if (!Directory.Exists(path))
            {
                return 0x80044102;
            }
            path = Path.GetFullPath(path);
            ReplaceText(&p->m_pDirectory, path);
            if (p->m_hTree != null)
            {
                SelectTreeFolder(p, path);
            }
            return SearchFile(p);
        }

        internal static uint ChangeFileFilter(CFileSelectOpetion* p, string filter)
        {
            if (SplitFilter(filter) == null)
            {
                return 0x80044101;
            }
            ReplaceText(&p->m_pFilter, filter);
            return 0;
        }

        /// <summary>
        /// Searches the current folder with the current filter and refills the list; before the
        /// load there is no list to fill.
        /// </summary>
        internal static uint SearchFile(CFileSelectOpetion* p)
        {
            if (p->m_hList == null)
            {
                return 0;
            }
            string[] names;
            try
            {
                names = FindFiles(p);
            }
            catch (Exception)
            {
                return 0x80044100;
            }
            SendMessageW(p->m_hList, LVM_DELETEALLITEMS, IntPtr.Zero, IntPtr.Zero);
            for (int i = 0; i < names.Length; i++)
            {
                LVITEMW item = new LVITEMW();
                item.mask = LVIF_TEXT;
                item.iItem = i;
                fixed (char* pName = names[i])
                {
                    item.pszText = pName;
                    SendMessageW(p->m_hList, LVM_INSERTITEMW, IntPtr.Zero, (IntPtr)(&item));
                }
            }
            return 0;
        }

        // The small shell icon of the current folder; the one handed out before is destroyed.
        internal static IntPtr GetDirectoryIcon(CFileSelectOpetion* p)
        {
            SHFILEINFOW info = new SHFILEINFOW();
            SHGetFileInfoW(new string(p->m_pDirectory), 0, &info, (uint)sizeof(SHFILEINFOW), SHGFI_ICON | SHGFI_SMALLICON);
            if (p->m_hIcon != IntPtr.Zero)
            {
                DestroyIcon(p->m_hIcon);
            }
            return p->m_hIcon = info.hIcon;
        }

        // The tree's background, kept for the load when the tree is not loaded yet.
        internal static void SetTreeBackground(CFileSelectOpetion* p, uint crBack)
        {
            p->m_crTreeBk = crBack;
            if (p->m_hTree != null)
            {
                SendMessageW(p->m_hTree, TVM_SETBKCOLOR, IntPtr.Zero, (IntPtr)(int)crBack);
            }
        }

        // The names of the current folder's files that match a pattern of the current filter, sorted.
        internal static string[] FindFiles(CFileSelectOpetion* p)
        {
            string directory = new string(p->m_pDirectory);
            return SplitFilter(new string(p->m_pFilter)).SelectMany(pattern => Directory.GetFiles(directory, pattern))
                .Select(Path.GetFileName).Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        // The patterns of a filter such as "*.mp3;*.wav", or null for a filter that can't be used.
        static string[] SplitFilter(string filter)
        {
            string[] patterns = (filter ?? "").Split(';').Select(s => s.Trim()).Where(s => s.Length != 0).ToArray();
            return (patterns.Length == 0 || patterns.Any(s => s.IndexOfAny(s_InvalidPatternChars) >= 0)) ? null : patterns;
        }

        // Adds a tree item for each folder under hParent (the root when zero); a folder's
        // subfolders are added when it is first expanded.
        static void InsertFolders(CFileSelectOpetion* p, IntPtr hParent, string[] folders)
        {
            foreach (string folder in folders)
            {
                TVINSERTSTRUCTW insert = new TVINSERTSTRUCTW();
                insert.hParent = hParent;
                insert.hInsertAfter = TVI_LAST;
                insert.item.mask = TVIF_TEXT | TVIF_CHILDREN | TVIF_PARAM;
                insert.item.cChildren = 1;
                insert.item.lParam = Marshal.StringToHGlobalUni(folder);   // freed on TVN_DELETEITEM
                fixed (char* pText = (hParent == IntPtr.Zero) ? folder : Path.GetFileName(folder))
                {
                    insert.item.pszText = pText;
                    SendMessageW(p->m_hTree, TVM_INSERTITEMW, IntPtr.Zero, (IntPtr)(&insert));
                }
            }
        }

        // Expands the tree down to path and selects it, or the nearest of its folders that the
        // tree holds.
        static void SelectTreeFolder(CFileSelectOpetion* p, string path)
        {
            string target = path.TrimEnd('\\') + "\\";
            IntPtr hFound = IntPtr.Zero;
            p->m_bTreeUpdating = 1;
            try
            {
                IntPtr hItem = SendMessageW(p->m_hTree, TVM_GETNEXTITEM, (IntPtr)TVGN_ROOT, IntPtr.Zero);
                while (hItem != IntPtr.Zero)
                {
                    string item = GetItemFolder(p, hItem).TrimEnd('\\') + "\\";
                    uint next = TVGN_NEXT;
                    if (target.StartsWith(item, StringComparison.OrdinalIgnoreCase))
                    {
                        hFound = hItem;
                        if (target.Length == item.Length)
                        {
                            break;
                        }
                        SendMessageW(p->m_hTree, TVM_EXPAND, (IntPtr)TVE_EXPAND, hItem);
                        next = TVGN_CHILD;
                    }
                    hItem = SendMessageW(p->m_hTree, TVM_GETNEXTITEM, (IntPtr)next, hItem);
                }
                SendMessageW(p->m_hTree, TVM_SELECTITEM, (IntPtr)TVGN_CARET, hFound);
            }
            finally
            {
                p->m_bTreeUpdating = 0;
            }
        }

        // The folder of a tree item.
        static string GetItemFolder(CFileSelectOpetion* p, IntPtr hItem)
        {
            TVITEMW item = new TVITEMW();
            item.mask = TVIF_PARAM;
            item.hItem = hItem;
            SendMessageW(p->m_hTree, TVM_GETITEMW, IntPtr.Zero, (IntPtr)(&item));
            return new string((char*)item.lParam);
        }

        // The controls' notifications.
        static void OnNotify(CFileSelectOpetion* p, NMHDR* pHdr)
        {
            NMTREEVIEWW* pTree = (NMTREEVIEWW*)pHdr;
            NMLISTVIEW* pList = (NMLISTVIEW*)pHdr;
            if (pHdr->code == TVN_DELETEITEMW)
            {
                Marshal.FreeHGlobal(pTree->itemOld.lParam);
                return;
            }
            if (p == null)
            {
                return;
            }
            if (pHdr->code == TVN_ITEMEXPANDINGW
                && IntPtr.Zero == SendMessageW(p->m_hTree, TVM_GETNEXTITEM, (IntPtr)TVGN_CHILD, pTree->itemNew.hItem))
            {
                InsertFolders(p, pTree->itemNew.hItem, Directory.GetDirectories(new string((char*)pTree->itemNew.lParam)));
            }
            else if (pHdr->code == TVN_SELCHANGEDW && p->m_bTreeUpdating == 0 && pTree->itemNew.lParam != IntPtr.Zero)
            {
                // A folder selected by hand: the same as ChangeDirectory.
                GetManager(p).ChangeDirectory(new string((char*)pTree->itemNew.lParam));
            }
            else if ((pHdr->code == NM_DBLCLK || (pHdr->code == LVN_ITEMCHANGED
                && (pList->uNewState & ~pList->uOldState & LVIS_SELECTED) != 0)) && pHdr->hwndFrom == p->m_hList && pList->iItem >= 0)
            {
                NotifyListItem(p, pList->iItem, pHdr->code == NM_DBLCLK);
            }
        }

        // Hands the full path of a list item to the manager as a native string.
        static void NotifyListItem(CFileSelectOpetion* p, int iItem, bool bDoubleClick)
        {
            char* pName = stackalloc char[(int)MAX_PATH];
            LVITEMW item = new LVITEMW();
            item.pszText = pName;
            item.cchTextMax = (int)MAX_PATH;
            SendMessageW(p->m_hList, LVM_GETITEMTEXTW, (IntPtr)iItem, (IntPtr)(&item));
            std.wstring str;
            InitString(&str, Path.Combine(new string(p->m_pDirectory), new string(pName)));
            try
            {
                if (bDoubleClick)
                {
                    GetManager(p).OnDoubleClickItemList(&str);
                }
                else
                {
                    GetManager(p).OnChangeSelectedItemList(&str);
                }
            }
            finally
            {
                FreeString(&str);
            }
        }

        // Sizes a control and the windows above it, levels in all, to cx by cy.
        static void ResizeControl(HWND__* hCtrl, int levels, int cx, int cy)
        {
            for (; levels > 0 && hCtrl != null; levels--, hCtrl = GetParent(hCtrl))
            {
                MoveWindow(hCtrl, 0, 0, cx, cy, 1);
            }
        }

        // The system's folder browser; the chosen folder's item id list, or zero when cancelled.
        internal static IntPtr BrowseForFolder(HWND__* hOwner)
        {
            char* pName = stackalloc char[(int)MAX_PATH];
            BROWSEINFOW info = new BROWSEINFOW();
            info.hwndOwner = hOwner;
            info.pszDisplayName = pName;
            info.ulFlags = BIF_RETURNONLYFSDIRS;
            return SHBrowseForFolderW(&info);
        }

        // Replaces a string that the option holds.
        static void ReplaceText(char** ppText, string text)
        {
            if (*ppText != null)
            {
                Marshal.FreeHGlobal((IntPtr)(*ppText));
            }
            *ppText = (text == null) ? null : (char*)Marshal.StringToHGlobalUni(text);
        }

        static CFileOpenManager GetManager(CFileSelectOpetion* p)
        {
            return (CFileOpenManager)GCHandle.FromIntPtr(p->m_hManager).Target;
        }

        internal static void MoveList(CFileSelectOpetion* p, ref System.Windows.Rect rcList)
        {
            ResizeControl(p->m_hList, 2, (int)rcList.Width, (int)rcList.Height);
        }

        internal static void MoveTree(CFileSelectOpetion* p, ref System.Windows.Rect rcTree)
        {
            ResizeControl(p->m_hTree, 1, (int)rcTree.Width, (int)rcTree.Height);
        }
        #endregion

        #region CShellProxy
        // Opens the file and reads its tags; throws when it can't be read.
        internal static CShellProxy* OpenMusicFile(CShellProxy* pProxy, string filename)
        {
            pProxy->m_hFile = GCHandle.ToIntPtr(GCHandle.Alloc(TagLib.File.Create(filename)));
            return pProxy;
        }

        internal static void CloseMusicFile(CShellProxy* pProxy)
        {
            GCHandle hFile = GCHandle.FromIntPtr(pProxy->m_hFile);
            ((TagLib.File)hFile.Target).Dispose();
            hFile.Free();
        }

        // A string for Title, Artist and Album, a TimeSpan for Duration.
        internal static object GetMusicProperty(CShellProxy* pProxy, MusicInfoPropertyID propertyID)
        {
            TagLib.File file = (TagLib.File)GCHandle.FromIntPtr(pProxy->m_hFile).Target;
            switch (propertyID)
            {
                case MusicInfoPropertyID.Title:
                    return file.Tag.Title ?? String.Empty;
                case MusicInfoPropertyID.Artist:
                    return file.Tag.JoinedPerformers ?? String.Empty;
                case MusicInfoPropertyID.Album:
                    return file.Tag.Album ?? String.Empty;
                case MusicInfoPropertyID.Duration:
                    return file.Properties.Duration;
            }
            return String.Empty;
        }
        #endregion

        #region Win32
        [DllImport("user32.dll")]
        internal static extern int DestroyWindow(HWND__* hWnd);
        [DllImport("user32.dll")]
        internal static extern HWND__* SetFocus(HWND__* hWnd);
        [DllImport("user32.dll")]
        internal static extern HWND__* GetWindow(HWND__* hWnd, uint uCmd);
        [DllImport("user32.dll")]
        static extern HWND__* GetParent(HWND__* hWnd);
        [DllImport("user32.dll")]
        static extern int IsWindow(HWND__* hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern HWND__* CreateWindowExW(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, HWND__* hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
        [DllImport("user32.dll")]
        static extern ushort RegisterClassExW(WNDCLASSEXW* pClass);
        [DllImport("user32.dll")]
        static extern IntPtr DefWindowProcW(HWND__* hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessageW(HWND__* hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern int MoveWindow(HWND__* hWnd, int x, int y, int width, int height, int repaint);
        [DllImport("user32.dll")]
        static extern int GetClientRect(HWND__* hWnd, int* pRect);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int SetPropW(HWND__* hWnd, string name, IntPtr data);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr GetPropW(HWND__* hWnd, string name);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr RemovePropW(HWND__* hWnd, string name);
        [DllImport("user32.dll")]
        static extern int DestroyIcon(IntPtr hIcon);
        [DllImport("comctl32.dll")]
        static extern int InitCommonControlsEx(int* pInit);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SHGetFileInfoW(string path, uint attributes, SHFILEINFOW* pInfo, uint size, uint flags);
        [DllImport("shell32.dll")]
        internal static extern int SHGetPathFromIDListW(IntPtr pidl, char* pPath);
        [DllImport("shell32.dll")]
        static extern IntPtr SHBrowseForFolderW(BROWSEINFOW* pInfo);
        #endregion
    }
}
