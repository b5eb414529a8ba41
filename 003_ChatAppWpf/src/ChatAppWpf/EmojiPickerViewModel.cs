/*
 * Backs an emoji picker view by holding the full emoji list given to SetEmojiData, filtering it by
 * a case-insensitive search on unicodeName, and exposing the matches as rows of five for binding.
 * Setting Search re-runs the filter, which rebuilds EmojiListModel and moves SelectedOuterIndex
 * back to the first row when any rows exist. SelectCommand passes the chosen emoji's character to
 * SelectAction. ShowEmojiPicker toggles IsOpen and clears the search when opening. Until
 * SetEmojiData has run, AllEmojisData is null, so a filter only logs an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ChatAppWpf
{
    public class EmojiPickerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        /// <summary>
        /// Kept whole so each search filters the complete list, not the previous result.
        /// </summary>
        private List<NewEmojis> AllEmojisData;

        private bool isOpen;
        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                // Change notification is raised only when the value actually differs.
                if (isOpen != value)
                {
                    isOpen = value;
                    OnPropertyChanged();
                }
            }
        }
        
        private string search;
        public string Search
        {
            get { 
                return search;
            }
            // Unlike IsOpen, assigning the same value still notifies and refilters.
            set 
            { 
                search = value;
                OnPropertyChanged();
                filterEmojis();
            }
        }

        private ICommand selectCommand;
        public ICommand SelectCommand
        {
            get
            {
                if (selectCommand == null)
                {
                    // Created on first access and cached, so bindings always get the same command
                    // instance.
                    selectCommand = new RelayCommand((param) => {
                        OnEmojiSelected(param);
                    });
                }
                return selectCommand;
            }
        }

        /// <summary>
        /// Set by the owner; receives the selected emoji's character string.
        /// </summary>
        public Action<string> SelectAction { get; set; }
        #endregion

        #region for Emoji Library
        private ObservableCollection<EmojiSubList> emojiListModel;
        public ObservableCollection<EmojiSubList> EmojiListModel
        {
            get
            {
                return emojiListModel;
            }
            set
            {
                emojiListModel = value;
                OnPropertyChanged();

                // An empty result leaves SelectedOuterIndex unchanged.
                if (emojiListModel.Count > 0)
                {
                    SelectedOuterIndex = 0;
                }
            }
        }

        private int selectedOuterIndex;
        public int SelectedOuterIndex
        {
            get
            {
                return selectedOuterIndex;
            }
            set
            {
                selectedOuterIndex = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public EmojiPickerViewModel()
        {
            
        }
        #endregion

        #region Methods
        public void SetEmojiData(List<NewEmojis> emojiList)
        {
            AllEmojisData = emojiList;
            // Assigning "" runs filterEmojis, which fills EmojiListModel with every emoji before
            // the picker is closed.
            Search = "";
            ShowEmojiPicker(false);
        }

        private void filterEmojis()
        {
            try
            {
                // Null, empty or whitespace-only text shows the whole list.
                if (string.IsNullOrWhiteSpace(search) || Search.ToLower() == "")
                {
                    insertEmoji(AllEmojisData);
                }
                else
                {
                    // Both sides are lowercased for a case-insensitive substring match; without
                    // AsOrdered, PLINQ does not guarantee the matches keep the source order.
                    var result = AllEmojisData.AsParallel().Where(x => x.unicodeName.ToLower().Contains(Search.ToLower()));
                    insertEmoji(result.ToList());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EmojipickerViewModel - filterEmojis : @E Exception : " + ex.Message);
            }
        }
        private void insertEmoji(List<NewEmojis> EmojisData)
        {
            try
            {
                ObservableCollection<EmojiSubList> all = new ObservableCollection<EmojiSubList>();
                // Row count is the ceiling of Count/5: 12 emojis give (12+4)/5 = 3 rows holding 5,
                // 5 and 2; 0 emojis give no rows.
                all = new ObservableCollection<EmojiSubList>(
                        Enumerable.Range(0, (EmojisData.Count + 4) / 5)
                                  .Select(index => new EmojiSubList
                                  {
                                      Index = index,
                                      Emojis = EmojisData.Skip(index * 5).Take(5).ToList()
                                  }));
                EmojiListModel = all;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EmojipickerViewModel - insertEmoji : @E Exception : " + ex.Message);
            }
        }
        private void OnEmojiSelected(object param)
        {
            // The command parameter must be the NewEmojis item, or the cast throws.
            NewEmojis emoji = (NewEmojis)param;
            SelectAction?.Invoke(emoji.character);
        }
        public void ShowEmojiPicker(bool isShow)
        {
            try
            {
                // Returning early means opening an already open picker does not clear its search.
                if (IsOpen == isShow)
                { 
                    return; 
                }

                // Opening resets the search to restore the full list; closing keeps whatever text
                // was typed.
                if (isShow == true && Search != "")
                {
                    Search = "";
                }
                IsOpen = isShow;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EmojipickerViewModel - ShowEmojiPicker : @E Exception : " + ex.Message);
            }
        }
        private void CreateJsonFile()
        {
            // Serializes the full list as JSON and overwrites supported_emojis.txt in the user's
            // Downloads folder.
            var _json = JsonConvert.SerializeObject(AllEmojisData);
            int emojiCount = AllEmojisData.Count();
            Log.WriteLogFile("CreateJsonFile() - AllEmojisData.Count() : " + emojiCount.ToString());
            string downloadsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "supported_emojis.txt");
            File.WriteAllText(downloadsPath, _json);
            Log.WriteLogFile("CreateJsonFile() : Saved in -> " +  downloadsPath);
        }
        #endregion
    }
}
