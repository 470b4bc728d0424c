/*
 * Wraps each VideoSourceType enum value in a selectable option for binding; GetAll builds a new
 * list on each call.
 */
using ValbeRia.Models;
using System;
using System.Collections.Generic;
using SytaRel.Models;

public sealed class VideoSourceOption : SelectedBindBase
{
    private VideoSourceType name;

    public VideoSourceType Name
    {
        get => name;
        set => name = value;
    }

    public static List<VideoSourceOption> GetAll()
    {
        List<VideoSourceOption> videoSourceModels = new List<VideoSourceOption>();
        foreach (var curValue in Enum.GetValues(typeof(VideoSourceType)))
        {
            videoSourceModels.Add(new VideoSourceOption() { Name = (VideoSourceType)curValue });
        }
        // Checks the option for the last value Enum.GetValues returns.
        videoSourceModels[videoSourceModels.Count - 1].IsSelected = true;
        return videoSourceModels;
    }

}
