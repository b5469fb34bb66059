/*
 * Wraps a file URI as a browser item that exposes a display title and delete, open and rename
 * commands. Running a command only raises the matching Deleted, Opened or Renamed event with this
 * item as sender, so subscribers do the actual work. Each command is built on first access and
 * then reused.
 */
using ViewModelLib;
using Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;

namespace FileBrowser
{
    internal class FileItem : Observable
    {
        private readonly Uri uri;
        private RelayCommand deleteCommand;
        private RelayCommand openCommand;
        private RelayCommand renameCommand;


        public FileItem(Uri uri)
        {
            this.uri = uri;
        }

        public Uri Uri
        {
            get
            {
                return uri;
            }
        }

        public string Title
        {
            get
            {
                // Takes the path's last segment without its extension, so a path ending in
                // docs/report.txt gives "report".
                return Path.GetFileNameWithoutExtension(uri.GetPathString());
            }
        }

        /// <summary>
        /// Hidden from property grids so only the data properties show there.
        /// </summary>
        [Browsable(false)]
        public ICommand DeleteCommand
        {
            get
            {
                // The same command instance is returned on every later get, so bindings keep one
                // object.
                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand(ExecuteDelete);
                }
                return deleteCommand;
            }
        }

        [Browsable(false)]
        public ICommand OpenCommand
        {
            get
            {
                if (openCommand == null)
                {
                    openCommand = new RelayCommand(ExecuteOpen);
                }
                return openCommand;
            }
        }

        [Browsable(false)]
        public ICommand RenameCommand
        {
            get
            {
                if (renameCommand == null)
                {
                    renameCommand = new RelayCommand(ExecuteRename);
                }
                return renameCommand;
            }
        }

        public event EventHandler Deleted;

        public event EventHandler Opened;

        public event EventHandler Renamed;

        private void OnDeleted(EventArgs e)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler delete = Deleted;
            if (delete != null)
            {
                delete(this, e);
            }
        }

        private void OnOpened(EventArgs e)
        {
            EventHandler open = Opened;
            if (open != null)
            {
                open(this, e);
            }
        }

        private void OnRenamed(EventArgs e)
        {
            EventHandler rename = Renamed;
            if (rename != null)
            {
                rename(this, e);
            }
        }

        /// <summary>
        /// The command parameter is ignored; handlers identify the item through the sender.
        /// </summary>
        private void ExecuteDelete(object parameter)
        {
            OnDeleted(EventArgs.Empty);
        }

        private void ExecuteOpen(object parameter)
        {
            OnOpened(EventArgs.Empty);
        }

        private void ExecuteRename(object parameter)
        {
            OnRenamed(EventArgs.Empty);
        }
    }
}
