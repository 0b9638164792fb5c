/*
 * Turns per-frame polling of gamepad 0 and the touch panel into change events. Init stores the
 * screen size used to scale touches, and Update, called once per frame, polls whichever devices
 * its flags select, pad first. Previous button, direction and touch states live in static fields,
 * so each event fires only when a state differs from the last poll. All events pass a null sender
 * and one shared argument object per kind, which is overwritten before every raise.
 */
using Sce.PlayStation.Core.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorvaRia {
    public class InputController {
        private static int MouseX=0, MouseY=0;
        private static float PadX=0, PadY=0;
        /// <summary>
        /// Keyed by touch ID; holds each active touch's last scaled position and a seen-this-poll
        /// flag between calls to Touches.
        /// </summary>
        private static Dictionary<int, TouchInfo> prevTouches = new Dictionary<int, TouchInfo>();
        private static EventPad EventPadInstance = new EventPad();
        private static EventTouch EventTouchInstance = new EventTouch();
        private static EventButton EventButtonInstance = new EventButton();
        public static event EventHandler<EventTouch> TouchesBegan;
        public static event EventHandler<EventTouch> TouchesMoved;
        public static event EventHandler<EventTouch> TouchesEnded;
        public static event EventHandler<EventPad> PadMoved;
        public static event EventHandler<EventButton> ButtonAChanged;
        public static event EventHandler<EventButton> ButtonBChanged;
        public static event EventHandler<EventButton> ButtonCChanged;
        public static event EventHandler<EventButton> ButtonDChanged;
        public static event EventHandler<EventButton> ButtonStartChanged;
        public static event EventHandler<EventButton> ButtonSelectChanged;
        private static bool Pressed;
        /// <summary>
        /// Last known state of each button, mapped as Cross to A, Circle to B, Square to C and
        /// Triangle to D; compared with each new poll to detect edges.
        /// </summary>
        private static bool ButtonA, ButtonB, ButtonC, ButtonD, ButtonStart, ButtonSelect;
        /// <summary>
        /// Must be set by Init before touches are read; while they are zero, every scaled touch
        /// coordinate is zero.
        /// </summary>
        private static float width, height;
        /*- Métodos -*/
        public static void Init(float Width, float Height) {
            width = Width;
            height = Height;
        }
        /// <summary>
        /// Each flag selects one device; a device that is not polled keeps its previous state, so
        /// its next poll reports changes against that older state.
        /// </summary>
        public static void Update(bool Pad, bool Touch) {
            if (Pad) InputController.Pad();
            if (Touch) Touches();
        }
        private static bool IsPressed(GamePadData Data, GamePadButtons Button) {
            // Masks all bits of Button, so a value with several bits counts as pressed only when
            // every one of them is set.
            return (Data.Buttons & Button) == Button;
        }
        private static void Pad() {
            GamePadData updata = GamePad.GetData(0);
            //BOTONES INDIVIDUALES
            if (IsPressed(updata, GamePadButtons.Cross)) {
                // Edge detection: the event fires once on the press and once on the release, not
                // on every frame the button is held; the same pattern repeats for the other five
                // buttons below.
                if (!ButtonA) {
                    ButtonA = true;
                    EventButtonInstance.ButtonStatus = ButtonA;
                    if (ButtonAChanged != null) {
                        ButtonAChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonA) {
                    ButtonA = false;
                    EventButtonInstance.ButtonStatus = ButtonA;
                    if (ButtonAChanged != null) {
                        ButtonAChanged(null, EventButtonInstance);
                    }
                }
            }
            if (IsPressed(updata, GamePadButtons.Circle)) {
                if (!ButtonB) {
                    ButtonB = true;
                    EventButtonInstance.ButtonStatus = ButtonB;
                    if (ButtonBChanged != null) {
                        ButtonBChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonB) {
                    ButtonB = false;
                    EventButtonInstance.ButtonStatus=ButtonB;
                    if (ButtonBChanged != null) {
                        ButtonBChanged(null, EventButtonInstance);
                    }
                }
            }
            if (IsPressed(updata, GamePadButtons.Square)) {
                if (!ButtonC) {
                    ButtonC = true;
                    EventButtonInstance.ButtonStatus = ButtonC;
                    if (ButtonCChanged != null) {
                        ButtonCChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonC) {
                    ButtonC = false;
                    EventButtonInstance.ButtonStatus = ButtonC;
                    if (ButtonCChanged != null) {
                        ButtonCChanged(null, EventButtonInstance);
                    }
                }
            }
            if (IsPressed(updata, GamePadButtons.Triangle)) {
                if (!ButtonD) {
                    ButtonD = true;
                    EventButtonInstance.ButtonStatus = ButtonD;
                    if (ButtonDChanged != null) {
                        ButtonDChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonD) {
                    ButtonD = false;
                    EventButtonInstance.ButtonStatus = ButtonD;
                    if (ButtonDChanged != null) {
                        ButtonDChanged(null, EventButtonInstance);
                    }
                }
            }
            if (IsPressed(updata, GamePadButtons.Select)) {
                if (!ButtonSelect) {
                    ButtonSelect = true;
                    EventButtonInstance.ButtonStatus = ButtonSelect;
                    if (ButtonSelectChanged != null) {
                        ButtonSelectChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonSelect) {
                    ButtonSelect = false;
                    EventButtonInstance.ButtonStatus = ButtonSelect;
                    if (ButtonSelectChanged != null) {
                        ButtonSelectChanged(null, EventButtonInstance);
                    }
                }
            }
            if (IsPressed(updata, GamePadButtons.Start)) {
                if (!ButtonStart) {
                    ButtonStart = true;
                    EventButtonInstance.ButtonStatus = ButtonStart;
                    if (ButtonStartChanged != null) {
                        ButtonStartChanged(null, EventButtonInstance);
                    }
                }
            }
            else {
                if (ButtonStart) {
                    ButtonStart = false;
                    EventButtonInstance.ButtonStatus = ButtonStart;
                    if (ButtonStartChanged != null) {
                        ButtonStartChanged(null, EventButtonInstance);
                    }
                }
            }
            // Directions start at zero each poll; Up and Left give -1, Down and Right give 1. When
            // opposite buttons are both held, the later check wins, so Down beats Up and Right
            // beats Left.
            float pX = 0, pY = 0;
            if (IsPressed(updata, GamePadButtons.Up)) {
                pY = -1;
            }
            if (IsPressed(updata, GamePadButtons.Down)) {
                pY = 1;
            }
            if (IsPressed(updata, GamePadButtons.Left)) {
                pX = -1;
            }
            if (IsPressed(updata, GamePadButtons.Right)) {
                pX = 1;
            }
            // PadMoved fires only when the direction changes, including the return to (0, 0) on
            // release; holding a direction raises nothing more.
            if ((PadX != pX) || (PadY != pY)) {
                PadX = pX;
                PadY = pY;
                EventPadInstance.X = PadX;
                EventPadInstance.Y = PadY;
                if (PadMoved != null) {
                    PadMoved(null, EventPadInstance);
                }
            }
        }
        private static void Touches() {
            List<TouchData> updata = Touch.GetData(0);
            // Mark phase: every known touch is marked absent, and only touches seen in this poll
            // are marked present again.
            foreach (var ct in prevTouches) {
                ct.Value.Exists = false;
            }
            if (updata.Count > 0) {
                foreach (TouchData m in updata) {
                    // Raw coordinates are shifted by 0.5 and scaled by the screen size, so -0.5
                    // maps to 0 and 0.5 to the full size; with width 960, a raw X of 0 gives 480.
                    EventTouchInstance.X = (m.X + 0.5f) * width;
                    EventTouchInstance.Y = (m.Y + 0.5f) * height;
                    EventTouchInstance.ID = m.ID;
                    switch (m.Status) {
                        // Only Down and Move keep a touch alive; any other status leaves it marked
                        // absent, so it is ended in the sweep below.
                        case (TouchStatus.Down):
                        case (TouchStatus.Move):
                            // A Move for an unknown ID is also treated as a new touch and raises
                            // TouchesBegan.
                            if (!prevTouches.ContainsKey(m.ID)) {// noone start touch
                                if (TouchesBegan != null) TouchesBegan(null, EventTouchInstance);
                                prevTouches.Add(m.ID, new TouchInfo {
                                    X = EventTouchInstance.X,
                                    Y = EventTouchInstance.Y,
                                    Exists=true
                                });
                            }
                            else {// many move
                                if (TouchesMoved != null) TouchesMoved(null, EventTouchInstance);
                                // TouchInfo is a class, so changing ti updates the stored entry in
                                // place without writing it back to the dictionary.
                                var ti = prevTouches[m.ID];//update prev info
                                ti.X = EventTouchInstance.X;
                                ti.Y = EventTouchInstance.Y;
                                ti.Exists = true;
                            }
                            break;
                    }
                }
            }
            // IDs are collected first because removing entries while enumerating the dictionary
            // would throw.
            List<int> erase = new List<int>();
            foreach (var m in prevTouches) {
                if (m.Value.Exists == false) erase.Add(m.Key);
            }
            foreach (int e in erase) {
                // TouchesEnded reports the last stored position, not a new reading; the entry is
                // removed even when no handler is attached.
                if (TouchesEnded != null) {
                    TouchInfo ti = prevTouches[e];
                    EventTouchInstance.X = ti.X;
                    EventTouchInstance.Y = ti.Y;
                    EventTouchInstance.ID = e;
                    TouchesEnded(null, EventTouchInstance);
                }
                prevTouches.Remove(e);
            }
        }
    }
}
