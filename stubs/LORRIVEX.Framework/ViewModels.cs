// Stand-in for the maker's view models: the about, licencing and log dialogs' models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using LORRIVEX.Framework.ApplicationContext;
using LORRIVEX.Framework.Licencing;
using LORRIVEX.Framework.UI.ViewModels.Diagnostics.Interfaces;

namespace LORRIVEX.Framework.UI.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public interface IAboutViewModel
    {
        string ApplicationName { get; }
        string Version { get; }
        DateTime ReleaseDate { get; }
        bool IsSplash { get; }
        string CurrentText { get; set; }
    }

    public class AboutViewModel : ViewModelBase, IAboutViewModel
    {
        private string _currentText;

        public AboutViewModel(IApplicationContext context, bool isSplash, string text = "")
        {
            ApplicationName = context.ApplicationName;
            Version = context.CurrentVersion;
            ReleaseDate = context.ReleaseDate;
            IsSplash = isSplash;
            _currentText = text;
        }

        public string ApplicationName { get; private set; }
        public string Version { get; private set; }
        public DateTime ReleaseDate { get; private set; }
        public bool IsSplash { get; private set; }

        public string CurrentText
        {
            get { return _currentText; }
            set
            {
                _currentText = value;
                OnPropertyChanged("CurrentText");
            }
        }
    }
}

namespace LORRIVEX.Framework.UI.ViewModels.Licencing
{
    /// <summary>
    /// Shows what the licencing service reads, and the service's yes or no to an added code.
    /// </summary>
    public class LicencingViewModel : ViewModelBase
    {
        private readonly LicencingManager _manager;
        private string _resultText;

        public LicencingViewModel(LicencingManager manager)
        {
            _manager = manager;
            Load();
        }

        public string HardwareId { get; private set; }
        public string[] DriveIds { get; private set; }
        public string[] Licences { get; private set; }
        public string[] Activations { get; private set; }
        public DateTime FirstStart { get; private set; }
        public string LicenceCode { get; set; }
        public string ActivationCode { get; set; }

        public string ResultText
        {
            get { return _resultText; }
            private set
            {
                _resultText = value;
                OnPropertyChanged("ResultText");
            }
        }

        public void Load()
        {
            HardwareId = _manager.Service.GetHardwareId();
            DriveIds = _manager.Service.GetHardwareIDsOfAllDrives();
            Licences = _manager.Service.GetLicences();
            Activations = _manager.Service.GetActivations();
            FirstStart = _manager.Service.GetFirstStart();
            OnPropertyChanged(null);
        }

        public bool AddLicence()
        {
            return Report(_manager.Service.AddLicence(LicenceCode), "licence");
        }

        public bool AddActivation()
        {
            return Report(_manager.Service.AddActivation(LicenceCode, HardwareId, ActivationCode), "activation");
        }

        private bool Report(bool added, string what)
        {
            Load();
            ResultText = added ? "The " + what + " was added." : "The " + what + " was refused.";
            return added;
        }
    }
}

namespace LORRIVEX.Framework.UI.ViewModels.Diagnostics.Interfaces
{
    public interface ILogViewModel
    {
        string ConfigFile { get; }
        IEnumerable<string> Lines { get; }

        void Reload();
    }
}

namespace LORRIVEX.Framework.UI.ViewModels.Diagnostics
{
    /// <summary>
    /// The lines of the log files in the log folder, newest file first.
    /// </summary>
    public class LogViewModel : ViewModelBase, ILogViewModel
    {
        private readonly string _logFolder;

        public LogViewModel(string configFile, string logFolder)
        {
            ConfigFile = configFile;
            _logFolder = logFolder;
            Reload();
        }

        public string ConfigFile { get; private set; }

        public IEnumerable<string> Lines { get; private set; }

        public void Reload()
        {
            var lines = new List<string>();
            if (Directory.Exists(_logFolder))
            {
                foreach (var file in new DirectoryInfo(_logFolder).GetFiles().OrderByDescending(x => x.LastWriteTimeUtc))
                {
                    // The logger keeps its file open for writing.
                    using (var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                    }
                }
            }

            Lines = lines;
            OnPropertyChanged("Lines");
        }
    }
}
