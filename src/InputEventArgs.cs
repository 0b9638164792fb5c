/*
 * Mutable event argument types that InputController fills and reuses for each raise, plus
 * TouchInfo, which stores one touch's last scaled position and whether it was seen in the current
 * poll.
 */
using Sce.PlayStation.Core;
using System;

namespace LorvaRia {
    public class EventButton : EventArgs {
        private bool _ButtonStatus;
        public bool ButtonStatus { get { return _ButtonStatus; } set { _ButtonStatus = value; } }
    }
    public class EventTouch : EventArgs {
        private float _X, _Y;
        private int _ID;
        public float X { get { return _X; } set { _X = value; } }
        public float Y { get { return _Y; } set { _Y = value; } }
        public int ID { get { return _ID; } set { _ID = value; } }
    }
    public class EventPad : EventArgs {
        private float _X, _Y;
        public float X { get { return _X; } set { _X = value; } }
        public float Y { get { return _Y; } set { _Y = value; } }
    }
    public class TouchInfo {
        public float X, Y;
        /// <summary>
        /// Cleared for all touches at the start of each poll; still false afterwards means the
        /// touch has ended.
        /// </summary>
        public bool Exists;
    }
}
