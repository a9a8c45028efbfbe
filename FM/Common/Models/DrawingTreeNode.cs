/*
 * A tree node for drawing lists that raises change notifications for its detail text, icon, busy
 * and selection state, and computes search-highlight ranges over its title. Selecting a node also
 * announces Accessory, which becomes a checkmark, so the view refreshes both together.
 * GetSearchTextSpanRanges splits the current search string on whitespace and returns start/end
 * index pairs for case-insensitive matches in the title, to be colored with SearchTextSpanColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Interfaces;
using Common.Controls.Tree;
using Common.Utilities;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.Models
{
    public class DrawingTreeNode : TreeNode
    {
        public DrawingTreeNode()
        {
            AutoExpandSingleChild = true;
        }

        /// <summary>
        /// Untyped payload attached to the node; readers must cast it back to whatever type was
        /// stored.
        /// </summary>
        public object DataObject;
        /// <summary>
        /// Generated once per instance, so two nodes built from the same data still get different
        /// GUIDs.
        /// </summary>
        public string GUID { get; } = Guid.NewGuid().ToString();
        string _Detail;

        public string Detail
        {
            get { return _Detail; }
            set
            {
                if (value == _Detail)
                    return;
                _Detail = value;
                OnPropertyChanged("Detail");
            }
        }
        string _IconFileName;
        public string IconFileName
        {
            get
            {
                return _IconFileName;
            }
            set
            {
                if (value == _IconFileName)
                    return;
                _IconFileName = value;
                OnPropertyChanged("IconFileName");
            }
        }

        bool _IsBusy;
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (_IsBusy == value)
                    return;
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (value == _IsSelected)
                    return;
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
                // Accessory is derived from IsSelected, so its change has to be announced here as
                // well.
                OnPropertyChanged("Accessory");
            }
        }

        public AccessoryType Accessory
        {
            get
            {
                return IsSelected ? AccessoryType.Checkmark : AccessoryType.None;
            }
        }

        public bool RemoveExpandButton
        {
            get
            {
                // Only root-level nodes can hide the expand button, and only when no child of
                // their Parent (the node itself included) is expandable; this reads Parent, so a
                // depth-0 node needs one. Deeper nodes always keep the button.
                if (Depth == 0)
                {
                    return Parent.Children.All(x => !x.IsExpandable);
                }

                return false;
            }


        }


        /// <summary>
        /// OR-ing 0xff000000 forces the alpha byte to full opacity on top of the info color value.
        /// </summary>
        public Color SearchTextSpanColor = Color.FromUint(0xff000000 | DaluxUtil.InfoColorUint);

        public List<KeyValuePair<int, int>> GetSearchTextSpanRanges()
        {
            var searchData = new List<KeyValuePair<int, int>>();

            if (string.IsNullOrWhiteSpace(CurrentSearchString))
            {
                return searchData;
            }

            var title = Title.ToLower();
            // A null separator array splits on whitespace and empty entries are dropped, so "ab
            // cd" gives "ab" and "cd".
            var searchStrings = CurrentSearchString.ToLower().Split((string[])null, StringSplitOptions.RemoveEmptyEntries);

            foreach (var eachSearchString in searchStrings)
            {
                var startIndex = 0;

                // Scanning resumes after the end of each match, so overlapping matches are
                // skipped: title "aaa" with term "aa" yields only (0,2).
                while (startIndex < title.Length)
                {
                    var matchIndex = title.IndexOf(eachSearchString, startIndex, StringComparison.InvariantCultureIgnoreCase);
                    if (matchIndex >= 0)
                    {
                        var newIndex = matchIndex + eachSearchString.Length;
                        startIndex = newIndex;
                        // Pairs are start and end-exclusive index: title "door" with term "oo"
                        // adds (1,3).
                        searchData.Add(new KeyValuePair<int, int>(matchIndex, newIndex));
                    }
                    else
                    {
                        startIndex = title.Length;
                    }
                }
            }
            // Drops pairs repeated when the same term appears twice in the search string;
            // overlapping ranges from different terms are kept.
            searchData = searchData.Distinct().ToList();
            return searchData;
        }
    }
}
