/*
 * Pairs a book's USFM text with a Base64 string that holds a binary-serialized list of UsfmModify
 * additions, so the two can travel together where a plain string is expected. The implicit string
 * conversion and ToString give only the USFM, or empty when it is null. Additions deserializes the
 * stored list when it is read. Equality and hashing compare both the USFM and the raw Base64 text.
 */
using Paratext.Data;
using Paratext.Data.StudyBible;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Paratext.InternalShared.ScriptureEditor
{
    public struct StudyBibleSourceObject
    {
        // One USFM book is not enough to hold all the state we need to be able to reverse, so create a struct to mimic a string of a USFM book,
        // but that also has enough info to actually save the concordance addition infornmation.
        private readonly string _originalUsfm;
        private readonly string _additionsState;

        /// <summary>
        /// The serializing constructor and the Additions getter share this one static formatter.
        /// </summary>
        public static BinaryFormatter BinaryFormatter = new BinaryFormatter();

        public bool Equals(StudyBibleSourceObject other)
        {
            return string.Equals(_originalUsfm, other._originalUsfm) && Equals(_additionsState, other._additionsState);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two field hashes using the multiplier 397, and a null field counts
                // as 0. The unchecked block lets the multiplication wrap around instead of
                // throwing on overflow.
                return ((_originalUsfm != null ? _originalUsfm.GetHashCode() : 0) * 397) ^ (_additionsState != null ? _additionsState.GetHashCode() : 0);
            }
        }

        public StudyBibleSourceObject(string originalUsfm, List<UsfmModify> additionsState)
        {
            _originalUsfm = originalUsfm;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter.Serialize(stream, additionsState);
                _additionsState = Convert.ToBase64String(stream.GetBuffer());
            }
        }

        /// <summary>
        /// Stores an already encoded string, in the form RawAdditionsState returns, without
        /// decoding or checking it.
        /// </summary>
        public StudyBibleSourceObject(string originalUsfm, string rawBase64Additions)
        {
            _originalUsfm = originalUsfm;
            _additionsState = rawBase64Additions;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is StudyBibleSourceObject))
                return false;
            StudyBibleSourceObject other = (StudyBibleSourceObject)obj;
            if (_originalUsfm != other._originalUsfm)
                return false;
            return _additionsState == other._additionsState;
        }

        public static implicit operator string(StudyBibleSourceObject a)
        {
            return a.ToString();
        }

        public override string ToString()
        {
            return _originalUsfm ?? string.Empty;
        }

        public List<UsfmModify> Additions
        {
            get
            {
                // Each read decodes and deserializes the Base64 text again, so every access builds
                // a new list.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(_additionsState)))
                    return (List<UsfmModify>)BinaryFormatter.Deserialize(stream);
            }
        }

        public string RawAdditionsState
        {
            get { return _additionsState; }
        }
    }
}
