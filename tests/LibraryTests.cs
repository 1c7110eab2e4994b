/*
 * Unit tests for the shared library pieces and for the app's converters, called directly and
 * including null and wrong-typed input. Item is a small BaseModel that raises its change events
 * both ways the base class offers, by expression and by name. Its Field shows what happens when an
 * expression names a field rather than a property. The remaining tests check commands, visibility
 * and byte converters, and the isolated-storage helper by the values they return.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Lanlelor.MS.WP7.Core.Commands;
using Lanlelor.MS.WP7.Core.Converters;
using Lanlelor.MS.WP7.Core.Helpers;
using Lanlelor.MS.WP7.Core.Model;
using VoiceNotes.Converters;
using Xunit;

// Tests share static state (the application, its settings, the console): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [DataContract]
    public class Item : BaseModel
    {
        private string _name;

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Changing is raised before the field is set and changed after it, the order that
                // ModelAnnouncesChangingThenChanged checks.
                OnPropertyChanging<Item, string>(x => x.Name);
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// This is a public field, not a property, so the expression in ChangeField names a member
        /// that BaseModel rejects with ArgumentException.
        /// </summary>
        public string Field;

        public void ChangeField()
        {
            OnPropertyChanged<Item, string>(x => x.Field);
        }
    }

    public class LibraryTests
    {
        [Fact]
        public void DelegateCommandRunsAsksAndAnnounces()
        {
            object ran = null;
            int changed = 0;
            DelegateCommand command = new DelegateCommand(o => ran = o, o => o != null);
            command.CanExecuteChanged += (s, e) => changed++;

            command.Execute("x");
            command.RaiseCanExecuteChanged();

            Assert.Equal("x", ran);
            Assert.True(command.CanExecute(1));
            Assert.False(command.CanExecute(null));
            // Exactly one CanExecuteChanged comes from the one call to RaiseCanExecuteChanged, and
            // Execute itself raises none.
            Assert.Equal(1, changed);
            // With no predicate given, a command can execute for any argument, including null.
            Assert.True(new DelegateCommand(o => { }).CanExecute(null));
        }

        [Fact]
        public void VisibilityConvertersGoBothWays()
        {
            BooleanToVisibilityConverter converter = new BooleanToVisibilityConverter();
            BooleanToVisibilityReversConverter reverse = new BooleanToVisibilityReversConverter();

            Assert.Equal(Visibility.Visible, converter.Convert(true, null, null, null));
            // Null is treated as false: Convert gives Collapsed, and ConvertBack of null gives
            // false.
            Assert.Equal(Visibility.Collapsed, converter.Convert(null, null, null, null));
            Assert.Equal(true, converter.ConvertBack(Visibility.Visible, null, null, null));
            Assert.Equal(false, converter.ConvertBack(null, null, null, null));
            Assert.Equal(Visibility.Collapsed, reverse.Convert(true, null, null, null));
            Assert.Equal(Visibility.Visible, reverse.Convert(null, null, null, null));
            Assert.Equal(true, reverse.ConvertBack(Visibility.Collapsed, null, null, null));
            Assert.Equal(false, reverse.ConvertBack(Visibility.Visible, null, null, null));
        }

        [Fact]
        public void AppConvertersShowKilobytesAndNegate()
        {
            ByteToKBConverter kilobytes = new ByteToKBConverter();

            // 3000 boxed as an int gives 2 KB, which is 3000 / 1024 with the fraction dropped. The
            // same number boxed as a long gives 0 KB.
            Assert.Equal("2 KB", kilobytes.Convert(3000, null, null, null));
            Assert.Equal("0 KB", kilobytes.Convert(3000L, null, null, null));
            Assert.Equal(false, new BoolReverseConverter().Convert(true, null, null, null));
        }

        [Fact]
        public void StorageHelperSavesAndReadsObjectsAndFiles()
        {
            IOStorageHelper.SaveData("item.xml", new Item { Name = "a long first name" });
            // Saving a shorter object over a longer one must replace the file rather than leave
            // bytes of the first behind, or the read below would not give b.
            IOStorageHelper.SaveData("item.xml", new Item { Name = "b" });
            IOStorageHelper.SaveFile("files", "data.bin", new byte[] { 1, 2, 3 });

            Assert.Equal("b", IOStorageHelper.ReadData<Item>("item.xml").Name);
            Assert.Equal(new byte[] { 1, 2, 3 }, IOStorageHelper.ReadFile("files", "data.bin"));
            Assert.True(IOStorageHelper.ElementExists("files", "data.bin"));
            Assert.False(IOStorageHelper.ElementExists("missing.xml"));
            // Missing data and missing files give null rather than throwing.
            Assert.Null(IOStorageHelper.ReadData<Item>("missing.xml"));
            Assert.Null(IOStorageHelper.ReadFile("missing", "data.bin"));
        }

        [Fact]
        public void ModelAnnouncesChangingThenChanged()
        {
            List<string> heard = new List<string>();
            Item item = new Item();
            item.PropertyChanging += (s, e) => heard.Add("changing " + e.PropertyName);
            item.PropertyChanged += (s, e) => heard.Add("changed " + e.PropertyName);

            item.Name = "n";

            Assert.Equal(new[] { "changing Name", "changed Name" }, heard);
            Assert.Throws<ArgumentException>(() => item.ChangeField());
        }
    }
}
