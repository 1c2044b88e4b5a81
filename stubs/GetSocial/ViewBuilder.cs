// Stand-in for the GetSocial SDK (GetSocialSdk.Core): IConfiguration, ViewBuilder, ActivitiesViewBuilder and Log.
using System;

namespace GetSocialSdk.Core
{
    public interface IConfiguration
    {
        void SetConfiguration(string configurationFile);
    }

    public abstract class ViewBuilder
    {
        public delegate void OnViewActionDelegate(string actionId);

        public string Title { get; private set; }

        public ViewBuilder SetTitle(string title)
        {
            Title = title;
            return this;
        }

        /// <summary>
        /// Show passes the builder's text to GetSocial.ShowView, which only logs it here; in the
        /// SDK, Show opens the view.
        /// </summary>
        public void Show()
        {
            GetSocial.Instance.ShowView(ToString());
        }
    }

    public class ActivitiesViewBuilder : ViewBuilder
    {
        private readonly string group;
        private readonly string tag;

        public ActivitiesViewBuilder(string group, string tag)
        {
            this.group = group;
            this.tag = tag;
        }

        public override string ToString()
        {
            return string.Format("activities({0}, {1}, \"{2}\")", group, tag, Title);
        }
    }

    public static class Log
    {
        public static void D(string format, params object[] args)
        {
            UnityEngine.Debug.Log(Format(format, args));
        }

        public static void W(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
