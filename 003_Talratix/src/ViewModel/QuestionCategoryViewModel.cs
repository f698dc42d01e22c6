/*
 * Represents a question category by its key, and derives a display title and a colour from that
 * key. The lookups are static, so callers can use them without an instance. The three known keys
 * are the constants, and GetAllCategories builds one view model per key in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Talratix.ViewModel
{
    class QuestionCategoryViewModel : ConnectedViewModel
    {
        public const string CATEGORY_DALVADEX = "dalvadex";
        public const string CATEGORY_DEVICESCRIPT = "deviceScript";
        public const string CATEGORY_DEVICEDEF= "deviceDef";

        public string Name { get; }
        public string Title => GetCategoryTitle(Name);
        public Color CategoryColor => GetCategoryColor(Name);

        public QuestionCategoryViewModel(string postCategory)
        {
            Name = postCategory;
        }

        /// <summary>
        /// Maps each known key to its colour. Any other key, null included, matches no case, trips
        /// a debug alert and falls back to a default colour.
        /// </summary>
        public static Color GetCategoryColor(string category)
        {
            switch (category)
            {
                case CATEGORY_DALVADEX:
                    return Color.FromArgb(248, 120, 135);
                case CATEGORY_DEVICESCRIPT:
                    return Color.FromArgb(244, 196, 54);
                case CATEGORY_DEVICEDEF:
                    return Color.FromArgb(31, 178, 94);
            }
            DebugAlert.Fail("Missing a category");
            return Color.FromArgb(74, 144, 226);
        }

        public static string GetCategoryTitle(string category)
        {
            switch (category)
            {
                case CATEGORY_DALVADEX:
                    return I18N.String(I18N.QnaCategoryTitleDalvadex);
                case CATEGORY_DEVICESCRIPT:
                    return I18N.String(I18N.QnaCategoryTitleDeviceScript);
                case CATEGORY_DEVICEDEF:
                    return I18N.String(I18N.QnaCategoryTitleDeviceDef);
            }
            // An unknown key gets an empty title without an alert, unlike the colour lookup.
            return "";
        }

        public static List<QuestionCategoryViewModel> GetAllCategories()
        {
            return new List<QuestionCategoryViewModel>{
                new QuestionCategoryViewModel(CATEGORY_DALVADEX),
                new QuestionCategoryViewModel(CATEGORY_DEVICESCRIPT),
                new QuestionCategoryViewModel(CATEGORY_DEVICEDEF)
            };
        }
    }
}
