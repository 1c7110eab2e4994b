/*
 * Observable voice note record: each setter stores the value and raises a change notification
 * named after the property, so bound views refresh.
 */
using System;
using Lanlelor.MS.WP7.Core.Model;


namespace VoiceNotes.Models
{
    public class VoiceNoteModel : BaseModel
    {
        string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged("Path");
            }
        }


        /// <summary>
        /// Zero means not yet measured: the view model fills Bytes and Duration from the file's
        /// length the first time the note is selected.
        /// </summary>
        long _bytes;

        public long Bytes
        {
            get { return _bytes; }
            set
            {
                _bytes = value;
                OnPropertyChanged("Bytes");
            }
        }

        private TimeSpan _duration;

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }
    }
}
