/*
 * Parses and rebuilds dotted infra names with an optional slash-marked namespace, and holds the
 * parsed parts. tryParse splits a full name into namespace, path, path items and final name; build
 * joins a path and namespace back into "/namespace.path". The FullName setter runs tryParse and
 * the getter runs build, and equality and hashing use only Namespace and Path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Driver.Infra {
    public class InfraID : IEquatable<InfraID> {
        public const char PathDivider = '.';
        public const char NamespaceDivider = '/';

        public static string build(IEnumerable<string> path, IEnumerable<string> _namespace = null) {
            return build(string.Join(PathDivider.ToString(), path), _namespace == null ? null : string.Join(NamespaceDivider.ToString(), _namespace));
        }
        public static string build(string path, string _namespace = null) {
            if (string.IsNullOrEmpty(_namespace))
                return path;
            // E.g. path "a.b" and namespace "x/y" give "/x/y.a.b"; a null or empty namespace
            // returns the path alone.
            return "/" + _namespace + "." + path;
        }

        public static bool tryParse(string full_path, out string path, out string _namespace, out string _name, out List<string> _path_item) {
            path = null;
            _namespace = null;
            _name = null;
            _path_item = new List<string>();
            if (string.IsNullOrEmpty(full_path))
                return false;
            // Surrounding spaces, tabs and dots are trimmed before splitting, so " a.b. " yields a
            // and b.
            var split = full_path.Trim(new[] {' ', '\t', PathDivider}).Split(PathDivider);
            if (split.Length == 0)
                return false;
            var has_name = tryParseNamespace(split[0], out _namespace);
            // Trace for "/ns.a.b.c": the first part gives namespace "ns", path items are a and b,
            // the name is c, and path is "a.b.c", leaving out the namespace part.
            for (var i = has_name ? 1 : 0; i < split.Length-1; i++) {
                _path_item.Add(split[i]);
            }
            _name = split[split.Length - 1];
            path = string.Join(PathDivider.ToString(), split, has_name ? 1 : 0, split.Length - (has_name ? 1 : 0));
            return true;
        }

        private static bool tryParseNamespace(string v, out string result) {
            result = null;
            if (v.Length < 2) //min 1 symbol for namespace name, and 1 for starting slash 
                return false;
            // A leading slash is stripped; a slash anywhere else keeps the whole part as the
            // namespace, so "x/y" stays "x/y".
            if (v[0] == NamespaceDivider) {
                result = v.Substring(1);
                return true;
            }
            if (v.Contains(NamespaceDivider)) {
                result = v;
                return true;
            }
            return false;
        }

        public static InfraID make(string full_path) {
            return new InfraID(full_path);
        }

        public InfraID() {
        }

        public InfraID(string full_name) {
            FullName = full_name;
        }

        public string Namespace { get; set; }
        public string Path { get; set; }

        public IReadOnlyList<string> PathItem { get; private set; }
        public string Name { get; private set; }
        public string FullName {
            get { return build(Path, Namespace); }
            // A null or empty value leaves all properties unchanged.
            set {
                string path;
                string _namespace;
                string _name;
                List<string> _path;
                if (tryParse(value, out path, out _namespace, out _name, out _path)) {
                    Path = path;
                    Namespace = _namespace;
                    Name = _name;
                    PathItem = _path;
                }
            }
        }
        public void copyFrom(InfraID other) {
            Path = other.Path;
            Namespace = other.Namespace;
            Name = other.Name;
            PathItem = other.PathItem;
        }

        public InfraID clone() {
            // Rebuilds from the string form and parses it again, so the copy gets its own path
            // item list.
            return new InfraID(build(Path, Namespace));
        }

        #region equals

        public bool Equals(InfraID other) {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Only Namespace and Path take part; Name and PathItem are ignored, matching
            // GetHashCode below.
            return string.Equals(Namespace, other.Namespace) && string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((InfraID)obj);
        }

        public override int GetHashCode() {
            unchecked {
                return ((Namespace != null ? Namespace.GetHashCode() : 0) * 397) ^ (Path != null ? Path.GetHashCode() : 0);
            }
        }
        #endregion
    }
}
