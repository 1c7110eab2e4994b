/*
 * Runs the voice note workflow: records microphone audio into isolated storage, keeps the list of
 * saved notes, and plays, pauses and deletes them. The microphone's BufferReady handler queues
 * captured buffers and flushes them to the current file once a megabyte is pending; StopRecord
 * drains the last audio, writes it and adds a path-to-title pair to App.StoredNotes.
 * UpdateNotesList rebuilds NotesList from that dictionary after each add or delete. Playback
 * submits a whole file as one buffer, and the state setters raise notifications for the derived
 * visibility flags.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Xna.Framework.Audio;
using Lanlelor.MS.WP7.Core.Commands;
using Lanlelor.MS.WP7.Core.Services.Navigation;
using Lanlelor.MS.WP7.Core.ViewModel;
using VoiceNotes.Resources;
using VoiceNotes.Models;
using System.Collections.ObjectModel;

namespace VoiceNotes.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        #region RecordingProperties

        /// <summary>
        /// Its BufferReady events arrive only while the XNA FrameworkDispatcher is updated, which
        /// XnaFrameworkDispatcherService does thirty times a second.
        /// </summary>
        private Microphone _mic;

        /// <summary>
        /// Captured buffers not yet written to the current file; WriteBuffersToStorage empties it
        /// after each flush.
        /// </summary>
        private IList<byte[]> _micBuffersCollection;

        public int WritedBytes
        {
            get { return _writedBytes; }
            private set
            {
                _writedBytes = value;
                OnPropertyChanged("WritedBytes");
            }
        }

        /// <summary>
        /// Bytes captured for the current recording; RecordedBytes minus WritedBytes is the amount
        /// still waiting in the buffer list.
        /// </summary>
        public int RecordedBytes
        {
            get { return _recordedBytes; }
            private set
            {
                _recordedBytes = value;
                OnPropertyChanged("RecordedBytes");
            }
        }

        private int _recordedBytes;

        private int _writedBytes;

        /// <summary>
        /// Path relative to the isolated store root, set in StartRecord and reset to empty after
        /// StopRecord.
        /// </summary>
        private string _currentRecordingFile;

        private string _noteTitle;

        private DateTime _startedRecord;


        public bool IsRecording
        {
            get { return _isRecording; }
            // The equality guard skips redundant notifications; IsNoteListEnabled is raised too
            // because it is derived from this flag.
            set
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                    OnPropertyChanged("IsRecording");
                    OnPropertyChanged("IsNoteListEnabled");

                    StartRecordCommand.RaiseCanExecuteChanged();
                    StopRecordCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string NoteTitle
        {
            get { return _noteTitle; }
            set
            {
                if (_noteTitle != value)
                {
                    _noteTitle = value;
                    OnPropertyChanged("NoteTitle");
                    // StartRecordCommand can only run with a non-empty title, so its state is
                    // refreshed on every change.
                    StartRecordCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region PlayerProperties

        private ObservableCollection<VoiceNoteModel> _notesList;
        public ObservableCollection<VoiceNoteModel> NotesList { get { return _notesList; } }


        /// <summary>
        /// Created at the microphone's sample rate in mono, so recorded bytes play back at the same
        /// speed without conversion.
        /// </summary>
        DynamicSoundEffectInstance playback;

        private bool _isRecording;

        private VoiceNoteModel _selectedNote;

        private bool _isPlaying;

        private bool _isPaused;

        public VoiceNoteModel SelectedNote
        {
            get
            {
                return _selectedNote;
            }
            set
            {
                // OnSelectedNoteChange runs before the notifications, so playback is stopped and
                // the note's size is filled in before the view reads it. Assigning the same note
                // again still stops playback.
                _selectedNote = value;
                OnSelectedNoteChange();
                PlaySelectedNoteCommand.RaiseCanExecuteChanged();
                DeleteSelectedNoteCommand.RaiseCanExecuteChanged();
                PauseSelectedNoteCommand.RaiseCanExecuteChanged();
                OnPropertyChanged("SelectedNote");
                OnPropertyChanged("IsPlayerVisible");
            }
        }
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                _isPlaying = value;
                OnPropertyChanged("IsPlaying");
                OnPropertyChanged("IsPlayVisible");
                OnPropertyChanged("IsPauseVisible");
                OnPropertyChanged("IsNoteListEnabled");
            }
        }
        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                _isPaused = value;
                OnPropertyChanged("IsPaused");
                OnPropertyChanged("IsPlayVisible");
                OnPropertyChanged("IsPauseVisible");
                OnPropertyChanged("IsNoteListEnabled");
            }
        }

        #endregion

        #region UIProperties

        public bool IsNoteListEnabled
        {
            get
            {
                // A paused note does not block the list, because PauseSelectedNote sets IsPlaying
                // to false.
                return !_isRecording && !_isPlaying;
            }
        }
        public bool IsPlayerVisible
        {
            get
            {
                return !(_selectedNote == null);
            }
        }
        public bool IsPlayVisible
        {
            get
            {
                // Playing gives false; paused, or neither playing nor paused, gives true.
                return _isPaused || !_isPlaying;
            }
        }
        public bool IsPauseVisible
        {
            get
            {
                return _isPlaying;
            }
        }

        public bool IsNoResults
        { get { return _notesList.Count == 0; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Resolving from App.IoC creates the container on first use; it needs App.RootFrame to
        /// exist already.
        /// </summary>
        public MainViewModel() : base(App.IoC.Resolve<INavigationService>(),
            App.IoC.Resolve<UIStrings>())
        {
            _isRecording = false; //nie nagrywa

            _mic = Microphone.Default;
            //Dodanie eventa, ktory skoncyl juz nagrywac
            _mic.BufferReady += new EventHandler<EventArgs>(Microphone_BufferReady);
            _micBuffersCollection = new List<byte[]>();
            _recordedBytes = 0;
            _writedBytes = 0;
            _currentRecordingFile = string.Empty;
            _noteTitle = string.Empty;


            playback = new DynamicSoundEffectInstance(_mic.SampleRate, AudioChannels.Mono);
            playback.BufferNeeded += new EventHandler<EventArgs>(Playback_BufferNeeded);

            _notesList = new ObservableCollection<VoiceNoteModel>();
            UpdateNotesList();
        }

        /// <summary>
        /// Builds new model objects on every call, so Bytes and Duration are measured again when a
        /// note is next selected. Order follows the dictionary's enumeration.
        /// </summary>
        private void UpdateNotesList()
        {
            _notesList.Clear();
            foreach (var record in App.StoredNotes)
            {
                _notesList.Add(new VoiceNoteModel() { Path = record.Key, Title = record.Value });
            }
            OnPropertyChanged("IsNoResults");
        }
        #endregion
        #region EventsHandler
        private void Microphone_BufferReady(object sender, EventArgs e)
        {
            // Sized for one full microphone buffer; the whole array is queued even if GetData
            // copied fewer bytes.
            byte[] microBuffer = new byte[_mic.GetSampleSizeInBytes(_mic.BufferDuration)];
            RecordedBytes += _mic.GetData(microBuffer);
            _micBuffersCollection.Add(microBuffer);
            //Zapis do pliku po co x bitach
            if (RecordedBytes - WritedBytes >= 1024 * 1024)
            {
                WriteBuffersToStorage();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends every pending buffer to the current file, creating the file on the first flush.
        /// WritedBytes grows by each array's full length, and the list is cleared only once the
        /// file is closed.
        /// </summary>
        private void WriteBuffersToStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = store.FileExists(_currentRecordingFile)
                    ? store.OpenFile(_currentRecordingFile, System.IO.FileMode.Append, System.IO.FileAccess.Write)
                    : store.CreateFile(_currentRecordingFile))
                {
                    foreach (var buffer in _micBuffersCollection)
                    {
                        stream.Write(buffer, 0, buffer.Length);
                        WritedBytes += buffer.Length;
                    }
                }
            }
            _micBuffersCollection.Clear();
        }
        #endregion
        #region RecordingMethods
        private void StartRecord()
        {
            // Clearing the selection stops any playback through OnSelectedNoteChange.
            SelectedNote = null;
            DateTime now = DateTime.Now;
            _startedRecord = now;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Year, year/month and year/month/day are created one level at a time. Month and
                // day are not zero-padded, so the third month gives folder 3 rather than 03.
                if (!store.DirectoryExists(now.Year.ToString()))
                {
                    store.CreateDirectory(now.Year.ToString());
                }
                if (!store.DirectoryExists(string.Format("{0}/{1}", now.Year, now.Month)))
                {
                    store.CreateDirectory(string.Format("{0}/{1}", now.Year, now.Month));
                }
                if (!store.DirectoryExists(string.Format("{0}/{1}/{2}", now.Year, now.Month, now.Day)))
                {
                    store.CreateDirectory(string.Format("{0}/{1}/{2}", now.Year, now.Month, now.Day));
                }
            }
            // The time of day names the file, so 14:05:09 gives VoiceNote14-05-09.mp3 inside the
            // day folder.
            this._currentRecordingFile = string.Format(
                "{0}/{1}/{2}/VoiceNote{3}.mp3", now.Year, now.Month, now.Day, now.ToString("HH-mm-ss"));
            _mic.Start();
            IsRecording = true;
        }

        private void StopRecord()
        {
            // Collects the audio captured since the last BufferReady before the microphone stops;
            // the buffer is cut to what was captured, so no silence is appended.
            byte[] microBuffer = new byte[_mic.GetSampleSizeInBytes(_mic.BufferDuration)];
            int capturedBytes = _mic.GetData(microBuffer);
            RecordedBytes += capturedBytes;
            // Trimming to the bytes GetData copied keeps unused zero bytes out of the file.
            Array.Resize(ref microBuffer, capturedBytes);
            _micBuffersCollection.Add(microBuffer);

            // Stopped only after the final GetData, so audio captured since the last BufferReady
            // is kept.
            _mic.Stop();

            WriteBuffersToStorage();
            // The path is the key and the title the value. The settings are saved to storage in
            // App's deactivation, closing and error handlers.
            App.StoredNotes.Add(new KeyValuePair<string, string>(_currentRecordingFile, _noteTitle));
            NoteTitle = string.Empty;
            _currentRecordingFile = string.Empty;
            // Resetting both counters makes the next recording's one-megabyte threshold start from
            // zero.
            RecordedBytes = 0;
            WritedBytes = 0;
            IsRecording = false;
            UpdateNotesList();
            MessageBox.Show(UIStrings.NoteAdded_msg);
        }

        #endregion

        #region PlayerMethods

        /// <summary>
        /// Each note is submitted as a single buffer, so an empty queue here means the note has
        /// finished and both flags return to idle.
        /// </summary>
        void Playback_BufferNeeded(object sender, EventArgs e)
        {
            if (playback.PendingBufferCount == 0)
            {
                IsPaused = false;
                IsPlaying = false;
            }
        }

        private void PlaySelectedNote()
        {
            IsPlaying = true;
            IsPaused = false;
            // After a pause, the queued buffer resumes from where it stopped instead of being
            // submitted again.
            if (playback.State == SoundState.Paused)
            {
                playback.Resume();
            }
            else
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(SelectedNote.Path))
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(SelectedNote.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // The whole file is loaded at once, so memory use grows with the
                            // note's length. If the file is missing, nothing is submitted before
                            // Play.
                            byte[] buffer = new byte[stream.Length];
                            stream.Read(buffer, 0, buffer.Length);
                            playback.SubmitBuffer(buffer);
                        }
                    }
                }
                playback.Play();
            }

        }
        private void PauseSelectedNote()
        {
            // Paused and playing are kept opposite, so the play button shows again and the note
            // list becomes usable.
            IsPaused = true;
            IsPlaying = false;
            playback.Pause();
        }
        private void DeleteSelectedNote()
        {
            // Playback is stopped before the prompt and stays stopped if the user cancels.
            playback.Stop();
            IsPaused = false;
            IsPlaying = false;
            if (MessageBox.Show(UIStrings.DeleteNote_question, SelectedNote.Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The settings entry is removed before the file, then the list is rebuilt from the
                // settings.
                App.StoredNotes.Remove(SelectedNote.Path);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.DeleteFile(SelectedNote.Path);
                }
                UpdateNotesList();
            }
        }
        private void OnSelectedNoteChange()
        {
            playback.Stop();
            IsPaused = false;
            IsPlaying = false;

            // Measured only once per model object: a positive Bytes means the size and duration
            // are already known.
            if (SelectedNote != null && SelectedNote.Bytes <= 0)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(SelectedNote.Path))
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(SelectedNote.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // GetSampleDuration turns a byte count in the microphone's format into
                            // a duration; the long length is cast to int.
                            SelectedNote.Duration = _mic.GetSampleDuration((int)stream.Length);
                            SelectedNote.Bytes = stream.Length;
                        }
                    }
                }
            }
        }
        #endregion
        #region IDelegateCommands

        private IDelegateCommand _startRecordCommand;
        public IDelegateCommand StartRecordCommand
        {
            get
            {
                // Created lazily on first access. It can run only when not recording and a title
                // has been entered; the IsRecording and NoteTitle setters refresh this check.
                return _startRecordCommand ?? (_startRecordCommand = new DelegateCommand(o => this.StartRecord(), o => !_isRecording && _noteTitle != string.Empty));
            }
        }

        private IDelegateCommand _stopRecordCommand;
        public IDelegateCommand StopRecordCommand
        {
            get
            {
                // Enabled only while recording, refreshed by the IsRecording setter.
                return _stopRecordCommand ??
                    (_stopRecordCommand = new DelegateCommand(o => this.StopRecord(), o => _isRecording));
            }
        }
        private IDelegateCommand _playSelectedNoteCommand;

        public IDelegateCommand PlaySelectedNoteCommand
        {
            get
            {
                // Play, pause and delete are all enabled whenever a note is selected; the
                // SelectedNote setter refreshes each of them.
                return _playSelectedNoteCommand ?? (_playSelectedNoteCommand = new DelegateCommand(o => this.PlaySelectedNote(), x => _selectedNote != null));
            }
        }

        private IDelegateCommand _pauseSelectedNoteCommand;

        public IDelegateCommand PauseSelectedNoteCommand
        {
            get
            {
                return _pauseSelectedNoteCommand ?? (_pauseSelectedNoteCommand = new DelegateCommand(o => this.PauseSelectedNote(), x => _selectedNote != null));
            }
        }

        private IDelegateCommand _deleteSelectedNoteCommand;

        public IDelegateCommand DeleteSelectedNoteCommand
        {
            get
            {
                return _deleteSelectedNoteCommand ?? (_deleteSelectedNoteCommand = new DelegateCommand(o => this.DeleteSelectedNote(), x => _selectedNote != null));
            }
        }

        private IDelegateCommand _deleteNoteCommand;

        public IDelegateCommand DeleteNoteCommand
        {
            get
            {
                // Takes the note as the command parameter, so a list item can be deleted without
                // selecting it. Parameters that are not a VoiceNoteModel are ignored, and no
                // CanExecute check is given.
                return _deleteNoteCommand ?? (_deleteNoteCommand = new DelegateCommand(o =>
                {
                    if (o is VoiceNoteModel)
                    {
                        DeleteNote(o as VoiceNoteModel);
                    }
                }));
            }
        }

        private void DeleteNote(VoiceNoteModel voiceNoteModel)
        {
            // Deleting the selected note goes through DeleteSelectedNote, so its playback is
            // stopped before the prompt.
            if (voiceNoteModel == SelectedNote)
            {
                DeleteSelectedNote();
                return;
            }

            // Same confirm, remove and rebuild steps as DeleteSelectedNote, but playback of the
            // selected note is left running.
            if (MessageBox.Show(UIStrings.DeleteNote_question, voiceNoteModel.Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.StoredNotes.Remove(voiceNoteModel.Path);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.DeleteFile(voiceNoteModel.Path);
                }
                UpdateNotesList();
            }
        }
        #endregion
    }
}
