/*
 * Gives every view model shortcuts to the local data model and the cloud cache.
 */
using System;
using Talratix.Cloud;

namespace Talratix.ViewModel
{
    abstract class BaseViewModel : BaseObservable
    {
        public DataModelLocal DataModel => AppContext.LocalDataModel;

        public Talratix.DataModel CloudCache => AppContext.DataModel;
    }
}
