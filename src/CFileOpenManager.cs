using System;
using System.Runtime.InteropServices;

namespace Qualeno.FileSelect
{
    //DLL 側の操作用
    public interface IWindowTreeUpdate
    {
        void OnWindowTreePositionChanged(ref System.Windows.Rect rcWindow);
    }

    public sealed partial class CFileOpenManager
    {
        /// <summary>
        /// Takes the hosted windows, attaches this manager to both controls, then shows the drives
        /// in the tree, opens initDirectory there and lists its files that match initFilterString.
        /// Any step that fails makes the load fail as a whole.
        /// </summary>
        public unsafe void LoadFileOpenManager(string initDirectory, string initFilterString)
        {
            this.m_TreeHwnd = m_FileTree.GetFileTreeHwnd();
            this.m_ListHwnd = m_FileList.GetFileListHwnd();
            m_FileTree.AttachWindowHandler(this);
            m_FileList.AttachWindowHandler(this);
            CFileSelectOpetion* pOption = this.m_pFileSelectOpetion;
            if (0 != Module1.LoadOption(pOption, m_TreeHwnd, m_ListHwnd, this)
                || 0 != Module1.ChangeFileFilter(pOption, initFilterString)
                || 0 != Module1.ChangeDirectory(pOption, initDirectory))
            {
                Fire_Error(0x80044103);
            }
            Fire_TreeSelectionChange();
        }

        public unsafe void ChangeDirectory(string path)
        {
            Fire_Error(Module1.ChangeDirectory(this.m_pFileSelectOpetion, path));
            Fire_TreeSelectionChange();
        }

        /// <summary>
        /// A shell item id list is taken as its file-system path; one without a path is no folder.
        /// </summary>
        public unsafe void ChangeDirectory(IntPtr pidl)
        {
            char* pPath = stackalloc char[260];
            if (pidl == IntPtr.Zero || 0 == Module1.SHGetPathFromIDListW(pidl, pPath))
            {
                Fire_Error(0x80044102);
                return;
            }
            ChangeDirectory(new string(pPath));
        }

        /* as フィルターの更新 */
        public unsafe void ChangeFileFilter(string flterString)
        {
            Fire_Error(Module1.ChangeFileFilter(this.m_pFileSelectOpetion, flterString));
            SearchFile();
        }

        /* as フォルダを選択 */
        public unsafe void SelectFolder()
        {
            IntPtr pidl = Module1.BrowseForFolder(this.m_TreeHwnd);
            if (pidl == IntPtr.Zero)
            {
                return;
            }
            try
            {
                ChangeDirectory(pidl);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// color is a boxed System.Windows.Media.Color; its alpha is not used.
        /// </summary>
        public unsafe void SetTreeBackground(ValueType color)
        {
            System.Windows.Media.Color c = (System.Windows.Media.Color)color;
            Module1.SetTreeBackground(this.m_pFileSelectOpetion, (uint)(c.R | c.G << 8 | c.B << 16));
        }

        private unsafe void C_FFinalize()
        {
            CFileSelectOpetion* pOption = this.m_pFileSelectOpetion;
            if (pOption != null)
            {
                Module1.ReleaseOption(pOption);
                Module1.delete(pOption);
                this.m_pFileSelectOpetion = null;
            }
        }

        // The tree's folder changed: CFileTree.SelectedItem takes its full path and small icon.
        private unsafe void Fire_TreeSelectionChange()
        {
            CFileSelectOpetion* pOption = this.m_pFileSelectOpetion;
            m_FileTree.SelectedItem = new TreeItem(new string(pOption->m_pDirectory), Module1.GetDirectoryIcon(pOption));
        }

        /* エラー通知 */
        // A native step's nonzero code is raised, and so thrown as a FacadeException; 0 goes on.
        private void Fire_Error(uint errorId)
        {
            if (errorId != 0)
            {
                GlobalObjects.g_ErrorParam.ErrorId = errorId;
                GlobalObjects.g_ErrorNotifyHandler.raise_OnErrorHandler(this, GlobalObjects.g_ErrorParam);
            }
        }
    }
}
