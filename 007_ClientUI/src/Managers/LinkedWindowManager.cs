/*
 * Keeps one replaying stream per link color, so windows sharing a color see the same latest data,
 * usually a Symbol. Publishers push through PublishLinkedWindowData or
 * CheckLinkSubscribeWindowConditions, and subscribers get the stream from SubscribeLinkedWindow.
 * UnsubcribeLinkedWindow resets a color to the default once no one listens. Every lookup goes
 * through GetWindowStream, which sends unknown colors to the no-color stream, and the streams live
 * in a static dictionary reached through the lazily built Instance.
 */
using Client.Global.Constants;
using Client.Global.Extensions;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reactive.Subjects;

namespace Client.UI.Managers
{
    public class LinkedWindowManager
    {
        static readonly object _lock = new();
        /// <summary>
        /// Static map from color key to a BehaviorSubject, which replays its latest value to each
        /// new subscriber; every constructor call replaces it with a fresh map.
        /// </summary>
        static Dictionary<string, BehaviorSubject<ExpandoObject>> LinkedColorWindows;
        static LinkedWindowManager linkedWindowManager;
        /// <summary>
        /// One placeholder object shared by every stream as its starting value; its Symbol of
        /// "Default" marks a color that holds no real data.
        /// </summary>
        private dynamic defaultObject = new ExpandoObject();

        public LinkedWindowManager()
        {
            defaultObject.Symbol = "Default";
            LinkedColorWindows = new();
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_NoColor,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_White,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Maroon,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Red,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Orange,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Yellow,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Green,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Silver,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Blue,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
            LinkedColorWindows.Add(
                LinkColorConstants.WindowLink_Aqua,
                new BehaviorSubject<ExpandoObject>(defaultObject)
                );
        }

        public void PublishLinkedWindowData(string color, ExpandoObject Data)
        {
            GetWindowStream(color).OnNext(Data);
        }

        public IObservable<ExpandoObject> SubscribeLinkedWindow(string color)
        {
           return  GetWindowStream(color);
        }

        /// <summary>
        /// A color not among the keys falls back to the no-color stream instead of throwing, so
        /// publishing to it reaches no-color subscribers.
        /// </summary>
        private BehaviorSubject<ExpandoObject> GetWindowStream(string color)
        {
            if (!LinkedColorWindows.ContainsKey(color))
                return LinkedColorWindows[LinkColorConstants.WindowLink_NoColor];

            return LinkedColorWindows[color];
        }

        public void UnsubcribeLinkedWindow(string color)
        {
            // Resets only after the last observer has gone; for an unknown color this checks the
            // no-color stream's observers, but the ContainsKey guard below stops any publish.
            if (!GetWindowStream(color).HasObservers)
            {
                // Because defaultObject is the shared instance, this assignment also applies to
                // every stream still holding it.
                defaultObject.Symbol = "Default";
                if (LinkedColorWindows.ContainsKey(color))
                {
                    LinkedColorWindows[color].OnNext(defaultObject);
                }
            }
        }

        /// <summary>
        /// With no listeners the symbol is stored so a window subscribing later receives it at
        /// once; with listeners it is pushed only when the color holds no real symbol, so an
        /// existing link is not overwritten.
        /// </summary>
        public void CheckLinkSubscribeWindowConditions(string selectedColor, string Symbol) {

            if (string.IsNullOrEmpty(Symbol))
                return;

            dynamic dataObj = new ExpandoObject();
            dataObj.Symbol = Symbol;

           
            // For example, with no window on this color, "ABC" is stored here and the next block
            // is skipped, since the observer count is still zero.
            if (!GetWindowStream(selectedColor).HasObservers )
            {
                GetWindowStream(selectedColor).OnNext(dataObj);
            }

            if (GetWindowStream(selectedColor).HasObservers)
            {
                // Reads the current value; a stored symbol that is empty or "Default" counts as
                // unlinked.
                GetWindowStream(selectedColor).TryGetValue(out var obj);
                obj.TryGetValue<string>("Symbol", out var linkedWindowSymbol);
                if ((string.IsNullOrEmpty(linkedWindowSymbol) || linkedWindowSymbol == "Default"))
                {
                    GetWindowStream(selectedColor).OnNext(dataObj);
                }
            }
        }



        #region windowLink Singleton

        /// <summary>
        /// Lazy singleton: the outer null check skips the lock once the instance is built, and the
        /// inner check under _lock stops two threads from each creating one.
        /// </summary>
        public static LinkedWindowManager Instance
        {
            get
            {
                if (linkedWindowManager == null)
                {
                    lock (_lock)
                    {
                        if (linkedWindowManager == null)
                        {
                            linkedWindowManager = new LinkedWindowManager();
                        }
                    }
                }
                return linkedWindowManager;
            }
        }

        #endregion
    }
}
