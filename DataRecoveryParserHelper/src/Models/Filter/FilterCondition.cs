using System;
using System.Collections.Generic;

namespace SytaRel.Models.Filter
{
    /// <summary>
    /// What the results are filtered by. Each mask starts at All; a null dictionary does not
    /// narrow, a null entry in one matches every name of that type or tag.
    /// </summary>
    public class FilterCondition
    {
        public FilterFileStatusType FileStatusType { get; set; } = FilterFileStatusType.All;
        public FilterFileType FileType { get; set; } = FilterFileType.All;
        public FilterFileSizeType FileSizeType { get; set; } = FilterFileSizeType.All;
        public FilterModifyTimeType ModifyTimeType { get; set; } = FilterModifyTimeType.All;
        public FilterTagsType TagsType { get; set; } = FilterTagsType.All;
        public bool HasExplicitSelection { get; set; }
        public DateTime? ModifyStartTime { get; set; }
        public DateTime? ModifyEndTime { get; set; }
        public Dictionary<FolderType, Dictionary<string, string>> FileTypeDic { get; set; }
        public Dictionary<TagsType, Dictionary<string, string>> TagDic { get; set; }
        /// <summary>
        /// The searched text.
        /// </summary>
        public string Text { get; set; }
    }
}
