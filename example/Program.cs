// The example: a WPF window, written in code, with the file tree and the file list side by side
// and the selected file below them. It runs on Windows only.
using System;
using System.Windows;
using System.Windows.Controls;
using Qualeno.FileSelect;

static class Program
{
    /// <summary>
    /// WPF needs a single-threaded apartment, so Main runs as STA.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        CFileOpenManager manager = new CFileOpenManager();
        TextBlock selected = new TextBlock();
        Grid grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.RowDefinitions.Add(new RowDefinition());
        // The first row takes all the height left over by the auto-sized second row, which holds
        // the selected file's text.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetColumn(manager.FileList, 1);
        Grid.SetRow(selected, 1);
        Grid.SetColumnSpan(selected, 2);
        grid.Children.Add(manager.FileTree);
        grid.Children.Add(manager.FileList);
        grid.Children.Add(selected);
        // Each new selection in the list is shown in the bottom row.
        manager.FileList.SelectionChanged += (sender, e) => selected.Text = e.SelectedItem;

        // The first command-line argument is the folder to open; without one, the user's Music
        // folder is used.
        string folder = (args.Length > 0) ? args[0] : Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        Window window = new Window { Title = "Qualeno.FileSelect", Width = 800, Height = 500, Content = grid };
        // The load waits for Loaded because it needs the controls' host windows, and without a
        // host the load fails with 0x80044103.
        window.Loaded += (sender, e) =>
        {
            try
            {
                manager.LoadFileOpenManager(folder, "*.mp3;*.wav");
            }
            catch (FacadeException ex)
            {
                // A failed load shows its error id and the folder in the bottom row.
                selected.Text = ex.ErrorID + ": " + folder;
            }
        };
        window.Closed += (sender, e) => manager.Dispose();
        new Application().Run(window);
    }
}
