/*
 * Wraps a StudioWarmStartValue's name and description for editing with description validation, and
 * builds a new value from the edited fields.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    class AppIOMappingViewModel : BaseDescViewModel
    {
        public AppIOMappingViewModel(StudioWarmStartValue cv) : base(cv.Name, cv.Desc)
        {
        }

        public StudioWarmStartValue ToModel()
        {
            return new StudioWarmStartValue(Name, Desc);
        }
    }
}
