namespace Paratext.InternalShared.ScriptureEditor
{
    using Paratext.Data;
    using PtxUtils;
    using SIL.Scripture;
    using System;
    using System.Collections.Generic;
    using System.Xml.XPath;

    /// <summary>
    /// EventArgs for Annotations Mapped event
    /// </summary>
    public class AnnotationsMappedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="annotationMap">Dictionary of annotations</param>
        public AnnotationsMappedEventArgs(Dictionary<string, Annotation> annotationMap)
        {
            // The dictionary is stored as given, so handlers see the same instance the annotator
            // returned.
            this.AnnotationMap = annotationMap;
        }

        /// <summary>
        /// Gets the dictionary of annotations
        /// </summary>
        public Dictionary<string, Annotation> AnnotationMap { get; private set; }
    }
}
