// Stand-in for Windows Media Center, the program that loads this add-in, and its add-in SDK
// (Microsoft.MediaCenter, .Hosting, .UI): only the members that AVControl calls. It has no screen:
// what Media Center would show or do is written to standard output, one line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Microsoft.MediaCenter;

namespace Microsoft.MediaCenter
{
    public enum DialogButtons
    {
        Ok = 1
    }

    public enum MediaType
    {
    }

    public class MediaCenterEnvironment
    {
        // Every line written so far, where a test can read it.
        public readonly List<string> Output = new List<string>();

        public MediaCenterEnvironment()
        {
            MediaExperience = new MediaExperience(this);
        }

        public MediaExperience MediaExperience { get; private set; }

        public void Dialog(string text, string caption, DialogButtons buttons, int timeout, bool modal)
        {
            Write("Dialog " + caption + ": " + text);
        }

        public void PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            Write("PlayMedia " + media);
        }

        internal void Write(string line)
        {
            Console.WriteLine(line);
            Output.Add(line);
        }
    }

    public class MediaExperience
    {
        internal MediaExperience(MediaCenterEnvironment environment)
        {
            Transport = new MediaTransport(environment);
        }

        public MediaTransport Transport { get; private set; }
    }

    public class MediaTransport
    {
        private readonly MediaCenterEnvironment environment;
        private float playRate;

        internal MediaTransport(MediaCenterEnvironment environment)
        {
            this.environment = environment;
        }

        public float PlayRate
        {
            get { return playRate; }
            set
            {
                playRate = value;
                environment.Write("PlayRate " + value);
            }
        }
    }
}

namespace Microsoft.MediaCenter.Hosting
{
    public class AddInHost
    {
        public AddInHost()
        {
            MediaCenterEnvironment = new MediaCenterEnvironment();
        }

        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }
    }

    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    // Media Center's screen shows one page at a time: the last one gone to that has not been left by BackPage.
    public class HistoryOrientedPageSession
    {
        private readonly Stack<KeyValuePair<string, IDictionary<string, object>>> history =
            new Stack<KeyValuePair<string, IDictionary<string, object>>>();

        // The page on the screen (null when none is), and the properties it was handed.
        public static string PageShown { get; private set; }
        public static IDictionary<string, object> PropertiesShown { get; private set; }

        public void GoToPage(string source, IDictionary<string, object> properties)
        {
            LoadMarkup(source);
            history.Push(new KeyValuePair<string, IDictionary<string, object>>(source, properties));
            Show();
        }

        public void BackPage()
        {
            if (history.Count > 0)
                history.Pop();
            Show();
        }

        private void Show()
        {
            PageShown = history.Count > 0 ? history.Peek().Key : null;
            PropertiesShown = history.Count > 0 ? history.Peek().Value : null;
        }

        // resx://Assembly/ResourceSet/Name: the markup that the assembly holds under that name.
        // Throws where there is none, or where it is not well-formed XML.
        private static XDocument LoadMarkup(string source)
        {
            string[] parts = source.Substring("resx://".Length).Split('/');
            ResourceManager resources = new ResourceManager(parts[1], Assembly.Load(parts[0]));
            string markup = resources.GetString(parts[2]);
            if (markup == null)
                throw new FileNotFoundException("No page at " + source);
            return XDocument.Parse(markup);
        }
    }
}

namespace Microsoft.MediaCenter.UI
{
    public class ModelItem
    {
    }

    public class ArrayListDataSet : ArrayList
    {
    }

    public class Choice : ModelItem
    {
        public IList Options { get; set; }
        public int ChosenIndex { get; set; }

        // As the screen shows it: every option, the chosen one in brackets.
        public override string ToString()
        {
            List<string> shown = new List<string>();
            for (int i = 0; i < Options.Count; i++)
                shown.Add(i == ChosenIndex ? "[" + Options[i] + "]" : Options[i].ToString());
            return string.Join(" ", shown);
        }
    }
}
