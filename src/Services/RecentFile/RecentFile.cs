/*
 * Holds one recently used file entry and defines its sort order. A sorted list of entries puts
 * favorites first, and within each group the most recently accessed files come first.
 */
using System;

namespace LorraVo.Services.RecentFile {
    public class RecentFile : IComparable<RecentFile> {
        #region Fields (5) 

        private String _name;
        private Boolean _favorite;
        private String _path;
        private DateTime _lastAccessDate;
        private RecentFileType _recentFileType;

        #endregion Fields 

        #region Properties (5) 

        public String Name {
            get { return _name; }
            set { _name = value; }
        }

        public Boolean Favorite {
            get { return _favorite; }
            set { _favorite = value; }
        }

        public String Path {
            get { return _path; }
            set { _path = value; }
        }

        public DateTime LastAccessDate {
            get { return _lastAccessDate; }
            set { _lastAccessDate = value; }
        }

        public RecentFileType RecentFileType {
            get { return _recentFileType; }
            set { _recentFileType = value; }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public int CompareTo(RecentFile other) {
            // A null other sorts after this entry.
            if (other == null)
                return -1;
            int result = 0;
            // XOR is true only when exactly one of the two is a favorite, and that one gets -1 so
            // it sorts first.
            if (this.Favorite ^ other.Favorite)
                result = this.Favorite ? -1 : 1;
            if (result == 0)
                return -DateTime.Compare(this.LastAccessDate, other.LastAccessDate);
            return result;
        }

        #endregion Methods 
    }
}
