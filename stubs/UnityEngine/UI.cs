// Stand-in for Unity's UI package (UnityEngine.UI): the text, image and toggle state the scripts set.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
    }

    public class Toggle : Behaviour
    {
        public bool isOn;
    }
}
