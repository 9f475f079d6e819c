// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// views, search filters and the results of finds, name resolution and batch calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        /// <summary>
        /// PageSize is internal and read-only here, while in the EWS Managed API it is a public
        /// settable property of the view.
        /// </summary>
        internal int PageSize { get; private set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public sealed class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        internal int PageSize { get; private set; }
        public int Offset { get; set; }
        public FolderTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    //One page of what a find matched
    public abstract class FindResults<T> : IEnumerable<T>
    {
        internal FindResults(IEnumerable<T> matches, int offset, int pageSize)
        {
            List<T> all = matches.ToList();
            TotalCount = all.Count;
            Page = new Collection<T>(all.Skip(offset).Take(pageSize).ToList());
            if (offset + Page.Count < TotalCount)
            {
                NextPageOffset = offset + Page.Count;
            }
        }

        internal Collection<T> Page { get; private set; }
        public int TotalCount { get; private set; }
        public int? NextPageOffset { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return Page.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class FindItemsResults<TItem> : FindResults<TItem> where TItem : Item
    {
        internal FindItemsResults(IEnumerable<TItem> matches, int offset, int pageSize) : base(matches, offset, pageSize)
        {
        }

        public Collection<TItem> Items
        {
            get { return Page; }
        }
    }

    public sealed class FindFoldersResults : FindResults<Folder>
    {
        internal FindFoldersResults(IEnumerable<Folder> matches, int offset, int pageSize) : base(matches, offset, pageSize)
        {
        }

        public Collection<Folder> Folders
        {
            get { return Page; }
        }
    }

    //A filter comparing a property of each candidate with a value
    public abstract class SearchFilter
    {
        private readonly PropertyDefinitionBase property;
        private readonly object value;
        private readonly Func<int, bool> accepts;

        private SearchFilter(PropertyDefinitionBase property, object value, Func<int, bool> accepts)
        {
            this.property = property;
            this.value = value;
            this.accepts = accepts;
        }

        internal bool Matches(ServiceObject candidate)
        {
            int? order = Compare(property.ValueOf(candidate), value);
            return order != null && accepts(order.Value);
        }

        //Compares a stored value with the filter's: strings without regard to case, other values by their order
        private static int? Compare(object stored, object value)
        {
            if (stored == null || value == null)
            {
                return stored == value ? 0 : (int?)null;
            }
            if (stored is string)
            {
                return string.Compare((string)stored, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
            }
            IComparable comparable = stored as IComparable;
            return comparable == null ? null : (int?)comparable.CompareTo(Convert.ChangeType(value, stored.GetType()));
        }

        public sealed class IsEqualTo : SearchFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value, order => order == 0)
            {
            }
        }

        public sealed class IsGreaterThanOrEqualTo : SearchFilter
        {
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value, order => order >= 0)
            {
            }
        }
    }

    public sealed class NameResolution
    {
        internal NameResolution(Contact contact)
        {
            Contact = contact;
        }

        public Contact Contact { get; private set; }
    }

    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> resolutions;

        internal NameResolutionCollection(IEnumerable<NameResolution> resolutions)
        {
            this.resolutions = resolutions.ToList();
        }

        public int Count
        {
            get { return resolutions.Count; }
        }

        public IEnumerator<NameResolution> GetEnumerator()
        {
            return resolutions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ServiceResponse
    {
        internal ServiceResponse(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// ErrorMessage is internal here, while the EWS class exposes it publicly.
        /// </summary>
        internal string ErrorMessage { get; private set; }
    }

    public sealed class ServiceResponseCollection<TResponse> where TResponse : ServiceResponse
    {
        private readonly List<TResponse> responses;

        internal ServiceResponseCollection(IEnumerable<TResponse> responses)
        {
            this.responses = responses.ToList();
        }

        public ServiceResult OverallResult
        {
            // This stub gives only Success or Error, with Error as soon as any response has an
            // error message, while the EWS class can also give Warning.
            get { return responses.All(r => r.ErrorMessage == null) ? ServiceResult.Success : ServiceResult.Error; }
        }
    }
}
