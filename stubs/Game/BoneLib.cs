// Stand-in for BoneLib (player access, notifications, BoneMenu) and the game's Il2CppSLZ.Marrow types
// that PhysicsRemover names. The host builds the player's rig and presses the buttons.
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppSLZ.Marrow;

namespace Il2CppSLZ.Marrow
{
    public class RigManager : Component { }

    public class InteractableHost : Component { }

    public class MarrowEntity : Component { }

    public class Hand : Component
    {
        public GameObject? HeldObject;

        // Lets go of what the hand holds.
        public void DetachJoint(bool isInstant, GameObject? only)
        {
            if (only == null || only == HeldObject) HeldObject = null;
        }
    }

    public class BaseController
    {
        // Set by the host: the buttons pressed down in this frame.
        public bool PrimaryDown, SecondaryDown, ThumbStickDown;
        public bool GetPrimaryInteractionButtonDown() => PrimaryDown;
        public bool GetSecondaryInteractionButtonDown() => SecondaryDown;
        public bool GetThumbStickDown() => ThumbStickDown;
    }
}

namespace BoneLib
{
    // The local player's rig, set by the host.
    public static class Player
    {
        public static RigManager? RigManager { get; set; }
        public static Transform? Head { get; set; }
        public static Hand? LeftHand { get; set; }
        public static Hand? RightHand { get; set; }
        public static BaseController? LeftController { get; set; }
        public static BaseController? RightController { get; set; }
    }
}

namespace BoneLib.Notifications
{
    public enum NotificationType { Information, Warning, Error, Success }

    public class NotificationText
    {
        public NotificationText(string text, Color color, bool richText) { Text = text; Color = color; RichText = richText; }
        public string Text { get; }
        public Color Color { get; }
        public bool RichText { get; }
    }

    public class Notification
    {
        public NotificationText? Title { get; set; }
        public NotificationText? Message { get; set; }
        public NotificationType Type { get; set; }
        public float PopupLength { get; set; } = 2f;
        public bool ShowTitleOnPopup { get; set; }
    }

    public static class Notifier
    {
        // The pop-up as the player sees it, on the console.
        public static void Send(Notification notification)
        {
            string title = notification.ShowTitleOnPopup ? notification.Title?.Text + ": " : "";
            Console.WriteLine($"[Pop-up {notification.Type}] {title}{notification.Message?.Text.Replace("\n", " ")}");
        }
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        protected Element(string name, Color color) { ElementName = name; ElementColor = color; }
        public string ElementName { get; set; }
        public Color ElementColor { get; set; }
        public abstract void OnElementSelected();
    }

    public class FunctionElement : Element
    {
        private readonly Action _callback;
        public FunctionElement(string name, Color color, Action callback) : base(name, color) { _callback = callback; }
        public override void OnElementSelected() => _callback();
    }

    public class BoolElement : Element
    {
        private readonly Action<bool> _callback;
        public BoolElement(string name, Color color, bool value, Action<bool> callback) : base(name, color) { Value = value; _callback = callback; }
        public bool Value { get; private set; }

        // A click flips the value and hands it on.
        public override void OnElementSelected()
        {
            Value = !Value;
            _callback(Value);
        }
    }

    public class PageLinkElement : Element
    {
        public PageLinkElement(Page page) : base(page.Name, page.Color) { LinkedPage = page; }
        public Page LinkedPage { get; }
        /// <summary>
        /// Selecting a link does nothing here, whereas in BoneLib it opens the linked page.
        /// </summary>
        public override void OnElementSelected() { }
    }

    public class Page
    {
        public Page(string name, Color color) { Name = name; Color = color; }
        public static Page Root { get; } = new Page("BoneMenu", Color.white);
        public string Name { get; }
        public Color Color { get; }
        public List<Element> Elements { get; } = new();

        /// <summary>
        /// maxElements is ignored here, so every element stays on one page; in BoneLib it caps how
        /// many elements a page shows before splitting them over further pages.
        /// </summary>
        public Page CreatePage(string name, Color color, int maxElements = 0, bool createLink = true)
        {
            var page = new Page(name, color);
            if (createLink) Elements.Add(new PageLinkElement(page));
            return page;
        }

        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback) => Add(new BoolElement(name, color, value, callback));
        public FunctionElement CreateFunction(string name, Color color, Action callback) => Add(new FunctionElement(name, color, callback));

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }
}
