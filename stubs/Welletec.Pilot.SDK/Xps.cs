// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK): the XPS viewer, its contexts and the
// remark entry stored in the "annotation" attribute.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public class XpsRenderContext
    {
        public DateTime SelectedVersion { get; set; }
        public IDataObject DataObject { get; set; }
    }

    public class XpsRenderClickPointContext
    {
        public Point ClickPoint { get; set; }
        public int PageNumber { get; set; }
    }

    public class DocumentAnnotationsListContext
    {
        public IEnumerable<IDataObject> SelectedAnnotations { get; set; }
    }

    public interface IMouseLeftClickListener
    {
        void OnLeftMouseButtonClick(XpsRenderClickPointContext pointContext);
    }

    public interface IXpsViewer
    {
        void SubscribeLeftMouseClick(IMouseLeftClickListener listener);
        void UnsubscribeLeftMouseClick(IMouseLeftClickListener listener);
    }

    /// <summary>
    /// One version of a remark; a list of these, XML-serialized, is the "annotation" attribute.
    /// </summary>
    public class XpsAnnotation
    {
        public string Kind { get; set; }
        public int PageNumber { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public DateTime Version { get; set; }
        public string Data { get; set; }
    }
}
