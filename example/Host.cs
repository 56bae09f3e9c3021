using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.UI;

namespace Example
{
    /// <summary>The field program's log: it keeps what the library logs, and prints it on request.</summary>
    public class Logger : IApplicationLogger
    {
        public readonly List<string> Lines = new List<string>();

        public bool IsLevelEnabled(LoggingLevels level)
        {
            return true;
        }

        public void Log(LoggingLevels level, object message)
        {
            Lines.Add(level + ": " + message);
        }

        public void Log(LoggingLevels level, object message, Exception e)
        {
            Lines.Add(level + ": " + message + " (" + e.Message + ")");
        }

        public void LogFormatted(LoggingLevels level, string formattedMessage, params object[] values)
        {
            Lines.Add(level + ": " + string.Format(formattedMessage, values));
        }
    }

    /// <summary>The field program's shape store: it keeps the shapes that a document hands it.</summary>
    public class ShapeStore : IShapeObjectStore
    {
        public readonly List<IGCPoint> Points = new List<IGCPoint>();
        public readonly List<IGCPolyline> Polylines = new List<IGCPolyline>();

        public void AddPoint(IGCPoint point)
        {
            Points.Add(point);
        }

        public void AddPolyline(IGCPolyline polyline)
        {
            Polylines.Add(polyline);
        }
    }

    /// <summary>The field program's dialogs: an error message is printed.</summary>
    public class UiFactory : IGCUIFactory
    {
        private readonly TextWriter output;

        public UiFactory(TextWriter output)
        {
            this.output = output;
        }

        public void ShowErrorMessage(NLSmartString message)
        {
            output.WriteLine("error shown: {0}", message);
        }
    }
}
