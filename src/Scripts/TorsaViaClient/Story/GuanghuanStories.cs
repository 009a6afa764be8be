/*
 * Serializable wrapper that holds a list of story definitions.
 */
using System.Collections.Generic;

[System.Serializable]
public sealed class GuanghuanStories
{
    public List<StoryDto> stories;
}
