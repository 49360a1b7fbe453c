/*
 * Serializable records of a window's position rectangle, state value, form ID and URL, collected
 * in an array that grows one entry at a time.
 */
using System;
using System.Drawing;

namespace VellaLia
{
    [Serializable]
    public class WindowsStates
    {
        public WindowsState[] WindowsState;

        public WindowsStates()
        {

        }

        /// <summary>
        /// A null window is ignored. Each add resizes the array by one, copying the existing
        /// entries, so a list with 2 entries becomes 3 and the new one goes at index 2.
        /// </summary>
        public void AddWindow(WindowsState ws)
        {
            if (ws == null)
                return;

            if (WindowsState == null)
            {
                WindowsState = new VellaLia.WindowsState[1];
            }
            else
            {
                Array.Resize(ref WindowsState, WindowsState.Length + 1);
            }

            WindowsState[WindowsState.Length - 1] = ws;
        }
    }

    [Serializable]
    public class WindowsState
    {
        public Rectangle WindowPosition;
        public int WindowState;

        public string FormID;
        public string URL;
    }
}
