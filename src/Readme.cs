/*
 * Data asset for a readme page: icon, title, a layout flag, and sections that each hold a heading,
 * body text, link text and URL.
 */
using UnityEngine;
using System;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string    title;
    public Section[] sections;
    public bool      loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
}
