/*
 * Criteria holding exactly one data parameter, as DataRepository.Load builds for an id lookup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvveVex.SmartDeployment.Common.Repository {
    public class DataCriteria : IDataCriteria {
        #region IDataCriteria Members

        private IEnumerable<IDataParameter> _parameterList;

        public DataCriteria(IDataParameter parameter) {
            // Wrapped read-only so callers enumerating ParameterList cannot add or remove
            // parameters through a cast to a list.
            _parameterList = new ReadOnlyCollection<IDataParameter>(new List<IDataParameter> { parameter });
        }

        public virtual IEnumerable<IDataParameter> ParameterList {
            get { return _parameterList ?? (_parameterList = new List<IDataParameter>()); }
        }

        #endregion IDataCriteria Members
    }
}
