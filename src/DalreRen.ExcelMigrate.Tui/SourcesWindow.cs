/*
 * Keeps a set of Excel file paths chosen for migration, with no duplicates. The Add button opens a
 * multi-select file dialog and keeps only paths that exist on disk, and pressing Delete on a list
 * entry asks for confirmation before removing it. After either change the list is reloaded from
 * the set and OnFilesSelected is raised with a new list copied from it.
 */
using Terminal.Gui;

namespace DalreRen.ExcelMigrate.Tui;

internal class SourcesWindow : FrameView
{
    public HashSet<String> SelectedFiles { get; private set; } = new();
    public event Action<List<String>>? OnFilesSelected;
    private ListView? ListElem;

    public SourcesWindow()
    {
        Title = "Root .xlsx Files";

        Button button = new("Add a file")
        {
            X = 0,
            Y = 0,
            Width = Dim.Fill()
        };
        button.Clicked += () =>
        {
            OpenDialog dialog = new("Select a .xls(x) file", "Add an Excel file to the migration process.")
            {
                AllowsMultipleSelection = true,
                CanChooseDirectories = false,
                CanChooseFiles = true,
            };

            Application.Run(dialog);

            // A cancelled or empty selection returns early, leaving the set, the list and the
            // listeners untouched.
            if (dialog.Canceled || dialog.FilePaths.Count == 0)
            {
                return;
            }

            foreach (String name in dialog.FilePaths)
            {
                if (File.Exists(name))
                {
                    SelectedFiles.Add(name);
                }
            }

            // ListElem is assigned further down in the constructor, before any click can run this
            // handler.
            ListElem!.SetSource(SelectedFiles.ToList());
            OnFilesSelected?.Invoke(SelectedFiles.ToList());
        };
        Add(button);

        ListElem = new(SelectedFiles.ToList())
        {
            X = 0,
            Y = 1,
            Width = Dim.Fill(),
            Height = Dim.Fill(),
        };

        // The list's open command is moved from its default key to Delete, so the OpenSelectedItem
        // handler below acts as remove.
        ListElem.ClearKeybinding(Command.OpenSelectedItem);
        ListElem.AddKeyBinding(Key.DeleteChar, Command.OpenSelectedItem);

        ListElem.OpenSelectedItem += (ListViewItemEventArgs arg) =>
        {
            // Stays false unless OK is pressed, so closing the dialog any other way keeps the
            // file.
            bool isOk = false;
            Button cancelButton = new("Cancel");
            cancelButton.Clicked += () => Application.RequestStop();
            Button okButton = new("OK");
            okButton.Clicked += () =>
            {
                isOk = true;
                Application.RequestStop();
            };

            Dialog dialog = new(string.Empty, cancelButton, okButton)
            {
                Text = "Are you sure you want to remove this file from the migration process?",
                TextAlignment = TextAlignment.Centered,
                Height = 4,
            };

            Application.Run(dialog);

            if (!isOk)
            {
                return;
            }

            // The cast holds because the list's source is always built from the string set.
            SelectedFiles.Remove((string)arg.Value);
            ListElem!.SetSource(SelectedFiles.ToList());
            OnFilesSelected?.Invoke(SelectedFiles.ToList());
        };

        Add(ListElem);
    }
}
