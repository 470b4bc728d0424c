/*
 * Carries a tag type, tag name and count on a SelectedBindBase item.
 */
using SytaRel.Models;

public sealed class TagSelection : SelectedBindBase
{
    public TagsType TagType { get; set; }
    public string TagName { get; set; }
    public int Count { get; set; }
}
