// Stand-in for the PaperPlaneTools RateBox plugin: no native dialog is shown; each prompt it is asked to show is kept in memory.
using System.Collections.Generic;

namespace PaperPlaneTools
{
    public class RateBox
    {
        public class Prompt
        {
            public string Title, Message, RateButton, CancelButton;
        }

        static RateBox instance;
        public static RateBox Instance { get { if (instance == null) instance = new RateBox(); return instance; } }
        public readonly List<Prompt> Shown = new List<Prompt>();

        public void Show(string title, string message, string rateButton, string cancelButton)
        {
            Shown.Add(new Prompt { Title = title, Message = message, RateButton = rateButton, CancelButton = cancelButton });
        }
    }
}
