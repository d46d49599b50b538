/*
 * Data contract for one audio track's metadata. DataContractSerializer or
 * DataContractJsonSerializer reads and writes these auto-properties under the names given in each
 * DataMember, so renaming a C# property leaves the wire format as it is, but changing a Name
 * alters it. The type holds no logic. Members left unset serialize as their defaults: null for
 * strings, 0 for the Int64 values and false for the flag.
 */
using System;
using System.Runtime.Serialization;

namespace AdCommLibrary.Model
{
    [DataContract]
    public class AudioTrack
    {
        #region DataMember

        [DataMember(Name = "id")]
        public string id
        {
            get; set;
        }


        [DataMember(Name = "title")]
        public string title
        {
            get; set;
        }


        [DataMember(Name = "singer")]
        public string singer
        {
            get; set;
        }


        [DataMember(Name = "album")]
        public string album
        {
            get; set;
        }


        [DataMember(Name = "url")]
        public string url
        {
            get; set;
        }


        [DataMember(Name = "size")]
        public Int64 size
        {
            get; set;
        }


        [DataMember(Name = "time")]
        public Int64 time
        {
            get; set;
        }


        [DataMember(Name = "name")]
        public string name
        {
            get; set;
        }


        [DataMember(Name = "albumId")]
        public string albumId
        {
            get; set;
        }


        [DataMember(Name = "mimetype")]
        public string mimetype
        {
            get; set;
        }


        /// <summary>
        /// The C# name IsDelete differs in case from the wire name "isDelete"; the DataMember Name
        /// keeps the lower-case form on the wire.
        /// </summary>
        [DataMember(Name = "isDelete")]
        public bool IsDelete
        {
            get; set;
        }
        #endregion

    }
}
