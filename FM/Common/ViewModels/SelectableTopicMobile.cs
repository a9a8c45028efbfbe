/*
 * Wraps a TopicMobile with an IsSelectable flag and copies its Name and SortOrder at construction.
 * LogoUrl is built by appending the topic's Logo plus ".png" to a fixed icon base address, and
 * falls back to a default tag icon when Logo is null or empty.
 */
using FM.Service;
using System;
namespace FM.Common.ViewModels
{
    public class SelectableTopicMobile
    {
        public TopicMobile Topic;

        public int SortOrder { get; set; }

        public bool IsSelectable { get; set; }

        public string Name { get; set; }

        public string LogoUrl { get; set; }

        /// <summary>
        /// topic must not be null; later changes to the topic's Name or SortOrder are not reflected
        /// here.
        /// </summary>
        public SelectableTopicMobile(TopicMobile topic, bool isSelectable)
        {
            Topic = topic;
            Name = topic.Name;
            IsSelectable = isSelectable;
            if (String.IsNullOrEmpty(Topic.Logo))
            {
                LogoUrl = "https://assets.example/Resources/Icons/tag.png";
            }
            else
            {
                LogoUrl = "https://assets.example/Resources/Icons/" + Topic.Logo + ".png";
            }
            SortOrder = topic.SortOrder;
        }
    }
}
