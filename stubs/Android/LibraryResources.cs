// Stand-in for the resource classes of the Android libraries the app binds (MvvmLight, Xamarin.Essentials,
// HockeyApp, PCLCrypto, PCLStorage): the fields the app's Resource.UpdateIdValues assigns, nothing more.
namespace GalaSoft.MvvmLight
{
    public partial class Resource
    {
        public partial class Attribute
        {
            /// <summary>
            /// Every int field here stays 0 and every int[] stays null until the app's
            /// Resource.UpdateIdValues assigns them, unlike the libraries' own Resource classes,
            /// whose fields start out holding the ids the library was built with.
            /// </summary>
            public static int fastScrollEnabled;
            public static int fastScrollHorizontalThumbDrawable;
            public static int fastScrollHorizontalTrackDrawable;
            public static int fastScrollVerticalThumbDrawable;
            public static int fastScrollVerticalTrackDrawable;
            public static int font;
            public static int fontProviderAuthority;
            public static int fontProviderCerts;
            public static int fontProviderFetchStrategy;
            public static int fontProviderFetchTimeout;
            public static int fontProviderPackage;
            public static int fontProviderQuery;
            public static int fontStyle;
            public static int fontWeight;
            public static int layoutManager;
            public static int reverseLayout;
            public static int spanCount;
            public static int stackFromEnd;
        }
        public partial class Boolean
        {
            public static int abc_action_bar_embed_tabs;
        }
        public partial class Color
        {
            public static int notification_action_color_filter;
            public static int notification_icon_bg_color;
            public static int ripple_material_light;
            public static int secondary_text_default_material_light;
        }
        public partial class Dimension
        {
            public static int compat_button_inset_horizontal_material;
            public static int compat_button_inset_vertical_material;
            public static int compat_button_padding_horizontal_material;
            public static int compat_button_padding_vertical_material;
            public static int compat_control_corner_material;
            public static int fastscroll_default_thickness;
            public static int fastscroll_margin;
            public static int fastscroll_minimum_range;
            public static int item_touch_helper_max_drag_scroll_per_frame;
            public static int item_touch_helper_swipe_escape_max_velocity;
            public static int item_touch_helper_swipe_escape_velocity;
            public static int notification_action_icon_size;
            public static int notification_action_text_size;
            public static int notification_big_circle_margin;
            public static int notification_content_margin_start;
            public static int notification_large_icon_height;
            public static int notification_large_icon_width;
            public static int notification_main_column_padding_top;
            public static int notification_media_narrow_margin;
            public static int notification_right_icon_size;
            public static int notification_right_side_padding_top;
            public static int notification_small_icon_background_padding;
            public static int notification_small_icon_size_as_large;
            public static int notification_subtext_size;
            public static int notification_top_pad;
            public static int notification_top_pad_large_text;
        }
        public partial class Drawable
        {
            public static int notification_action_background;
            public static int notification_bg;
            public static int notification_bg_low;
            public static int notification_bg_low_normal;
            public static int notification_bg_low_pressed;
            public static int notification_bg_normal;
            public static int notification_bg_normal_pressed;
            public static int notification_icon_background;
            public static int notification_template_icon_bg;
            public static int notification_template_icon_low_bg;
            public static int notification_tile_bg;
            public static int notify_panel_notification_icon_bg;
        }
        public partial class Id
        {
            public static int action_container;
            public static int action_divider;
            public static int action_image;
            public static int action_text;
            public static int actions;
            public static int async;
            public static int blocking;
            public static int chronometer;
            public static int forever;
            public static int icon;
            public static int icon_group;
            public static int info;
            public static int italic;
            public static int item_touch_helper_previous_elevation;
            public static int line1;
            public static int line3;
            public static int normal;
            public static int notification_background;
            public static int notification_main_column;
            public static int notification_main_column_container;
            public static int right_icon;
            public static int right_side;
            public static int tag_transition_group;
            public static int text;
            public static int text2;
            public static int time;
            public static int title;
        }
        public partial class Integer
        {
            public static int status_bar_notification_info_maxnum;
        }
        public partial class Layout
        {
            public static int notification_action;
            public static int notification_action_tombstone;
            public static int notification_template_custom_big;
            public static int notification_template_icon_group;
            public static int notification_template_part_chronometer;
            public static int notification_template_part_time;
        }
        public partial class String
        {
            public static int status_bar_notification_info_overflow;
        }
        public partial class Style
        {
            public static int TextAppearance_Compat_Notification;
            public static int TextAppearance_Compat_Notification_Info;
            public static int TextAppearance_Compat_Notification_Line2;
            public static int TextAppearance_Compat_Notification_Time;
            public static int TextAppearance_Compat_Notification_Title;
            public static int Widget_Compat_NotificationActionContainer;
            public static int Widget_Compat_NotificationActionText;
        }
        public partial class Styleable
        {
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int FontFamilyFont_android_font;
            public static int FontFamilyFont_android_fontStyle;
            public static int FontFamilyFont_android_fontWeight;
            public static int FontFamilyFont_font;
            public static int FontFamilyFont_fontStyle;
            public static int FontFamilyFont_fontWeight;
            public static int FontFamily_fontProviderAuthority;
            public static int FontFamily_fontProviderCerts;
            public static int FontFamily_fontProviderFetchStrategy;
            public static int FontFamily_fontProviderFetchTimeout;
            public static int FontFamily_fontProviderPackage;
            public static int FontFamily_fontProviderQuery;
            public static int[] RecyclerView;
            public static int RecyclerView_android_descendantFocusability;
            public static int RecyclerView_android_orientation;
            public static int RecyclerView_fastScrollEnabled;
            public static int RecyclerView_fastScrollHorizontalThumbDrawable;
            public static int RecyclerView_fastScrollHorizontalTrackDrawable;
            public static int RecyclerView_fastScrollVerticalThumbDrawable;
            public static int RecyclerView_fastScrollVerticalTrackDrawable;
            public static int RecyclerView_layoutManager;
            public static int RecyclerView_reverseLayout;
            public static int RecyclerView_spanCount;
            public static int RecyclerView_stackFromEnd;
        }
    }
}
namespace HockeyApp
{
    public partial class Resource
    {
        public partial class Color
        {
            public static int hockeyapp_background_header;
            public static int hockeyapp_background_light;
            public static int hockeyapp_background_white;
            public static int hockeyapp_button_background;
            public static int hockeyapp_button_background_pressed;
            public static int hockeyapp_button_background_selected;
            public static int hockeyapp_text_black;
            public static int hockeyapp_text_light;
            public static int hockeyapp_text_normal;
            public static int hockeyapp_text_white;
        }
        public partial class Drawable
        {
            public static int hockeyapp_btn_background;
        }
        public partial class Id
        {
            public static int button_add_response;
            public static int button_attachment;
            public static int button_login;
            public static int button_refresh;
            public static int button_send;
            public static int button_update;
            public static int input_email;
            public static int input_message;
            public static int input_name;
            public static int input_password;
            public static int input_subject;
            public static int label_author;
            public static int label_date;
            public static int label_last_updated;
            public static int label_message;
            public static int label_text;
            public static int label_title;
            public static int label_version;
            public static int list_attachments;
            public static int list_feedback_messages;
            public static int text_headline;
            public static int view_header;
            public static int web_update_details;
            public static int wrapper_attachments;
            public static int wrapper_feedback;
            public static int wrapper_feedback_scroll;
            public static int wrapper_messages;
            public static int wrapper_messages_buttons;
        }
        public partial class Layout
        {
            public static int hockeyapp_activity_expiry_info;
            public static int hockeyapp_activity_feedback;
            public static int hockeyapp_activity_login;
            public static int hockeyapp_fragment_update;
            public static int hockeyapp_view_feedback_message;
        }
        public partial class String
        {
            public static int hockeyapp_crash_dialog_app_name_fallback;
            public static int hockeyapp_crash_dialog_message;
            public static int hockeyapp_crash_dialog_negative_button;
            public static int hockeyapp_crash_dialog_neutral_button;
            public static int hockeyapp_crash_dialog_positive_button;
            public static int hockeyapp_crash_dialog_title;
            public static int hockeyapp_dialog_error_message;
            public static int hockeyapp_dialog_error_title;
            public static int hockeyapp_dialog_positive_button;
            public static int hockeyapp_download_failed_dialog_message;
            public static int hockeyapp_download_failed_dialog_negative_button;
            public static int hockeyapp_download_failed_dialog_positive_button;
            public static int hockeyapp_download_failed_dialog_title;
            public static int hockeyapp_error_install_form_unknown_sources_disabled;
            public static int hockeyapp_error_no_external_storage_permission;
            public static int hockeyapp_error_no_network_message;
            public static int hockeyapp_expiry_info_text;
            public static int hockeyapp_expiry_info_title;
            public static int hockeyapp_feedback_attach_file;
            public static int hockeyapp_feedback_attach_picture;
            public static int hockeyapp_feedback_attachment_added;
            public static int hockeyapp_feedback_attachment_button_text;
            public static int hockeyapp_feedback_attachment_error;
            public static int hockeyapp_feedback_attachment_loading;
            public static int hockeyapp_feedback_attachment_remove_description;
            public static int hockeyapp_feedback_attachment_removed;
            public static int hockeyapp_feedback_email_hint;
            public static int hockeyapp_feedback_email_hint_required;
            public static int hockeyapp_feedback_fetching_feedback_text;
            public static int hockeyapp_feedback_last_updated_text;
            public static int hockeyapp_feedback_max_attachments_allowed;
            public static int hockeyapp_feedback_message_hint;
            public static int hockeyapp_feedback_message_hint_required;
            public static int hockeyapp_feedback_name_hint;
            public static int hockeyapp_feedback_name_hint_required;
            public static int hockeyapp_feedback_new_answer_notification_message;
            public static int hockeyapp_feedback_notification_channel;
            public static int hockeyapp_feedback_notification_title;
            public static int hockeyapp_feedback_refresh_button_text;
            public static int hockeyapp_feedback_response_button_text;
            public static int hockeyapp_feedback_screenshot_fail;
            public static int hockeyapp_feedback_screenshot_notification_message;
            public static int hockeyapp_feedback_select_file;
            public static int hockeyapp_feedback_select_picture;
            public static int hockeyapp_feedback_send_button_text;
            public static int hockeyapp_feedback_send_generic_error;
            public static int hockeyapp_feedback_send_network_error;
            public static int hockeyapp_feedback_sending_feedback_text;
            public static int hockeyapp_feedback_sent_toast;
            public static int hockeyapp_feedback_subject_hint;
            public static int hockeyapp_feedback_subject_hint_required;
            public static int hockeyapp_feedback_title;
            public static int hockeyapp_feedback_validate_email_empty;
            public static int hockeyapp_feedback_validate_email_error;
            public static int hockeyapp_feedback_validate_name_error;
            public static int hockeyapp_feedback_validate_subject_error;
            public static int hockeyapp_feedback_validate_text_error;
            public static int hockeyapp_login_email_hint_required;
            public static int hockeyapp_login_headline_text;
            public static int hockeyapp_login_headline_text_email_only;
            public static int hockeyapp_login_login_button_text;
            public static int hockeyapp_login_missing_credentials_toast;
            public static int hockeyapp_login_password_hint_required;
            public static int hockeyapp_paint_dialog_message;
            public static int hockeyapp_paint_dialog_negative_button;
            public static int hockeyapp_paint_dialog_neutral_button;
            public static int hockeyapp_paint_dialog_positive_button;
            public static int hockeyapp_paint_indicator_toast;
            public static int hockeyapp_paint_menu_clear;
            public static int hockeyapp_paint_menu_save;
            public static int hockeyapp_paint_menu_undo;
            public static int hockeyapp_update_already_installed;
            public static int hockeyapp_update_button;
            public static int hockeyapp_update_dialog_message;
            public static int hockeyapp_update_dialog_negative_button;
            public static int hockeyapp_update_dialog_positive_button;
            public static int hockeyapp_update_dialog_title;
            public static int hockeyapp_update_loading;
            public static int hockeyapp_update_mandatory_toast;
            public static int hockeyapp_update_newest_version;
            public static int hockeyapp_update_no_info;
            public static int hockeyapp_update_restore;
            public static int hockeyapp_update_title;
            public static int hockeyapp_update_unknown_size;
            public static int hockeyapp_update_version;
            public static int hockeyapp_update_version_details_label;
            public static int library_name;
        }
        public partial class Style
        {
            public static int HockeyApp_ButtonStyle;
            public static int HockeyApp_EditTextStyle;
            public static int HockeyApp_SingleLineInputStyle;
        }
    }
}
namespace PCLCrypto
{
    public partial class Resource
    {
        public partial class String
        {
            public static int ApplicationName;
            public static int Hello;
        }
    }
}
namespace PCLStorage
{
    public partial class Resource
    {
        public partial class String
        {
            public static int ApplicationName;
            public static int Hello;
        }
    }
}
namespace Xamarin.Essentials
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public static int alpha;
            public static int coordinatorLayoutStyle;
            public static int font;
            public static int fontProviderAuthority;
            public static int fontProviderCerts;
            public static int fontProviderFetchStrategy;
            public static int fontProviderFetchTimeout;
            public static int fontProviderPackage;
            public static int fontProviderQuery;
            public static int fontStyle;
            public static int fontVariationSettings;
            public static int fontWeight;
            public static int keylines;
            public static int layout_anchor;
            public static int layout_anchorGravity;
            public static int layout_behavior;
            public static int layout_dodgeInsetEdges;
            public static int layout_insetEdge;
            public static int layout_keyline;
            public static int statusBarBackground;
            public static int ttcIndex;
        }
        public partial class Color
        {
            public static int browser_actions_bg_grey;
            public static int browser_actions_divider_color;
            public static int browser_actions_text_color;
            public static int browser_actions_title_color;
            public static int notification_action_color_filter;
            public static int notification_icon_bg_color;
            public static int ripple_material_light;
            public static int secondary_text_default_material_light;
        }
        public partial class Dimension
        {
            public static int browser_actions_context_menu_max_width;
            public static int browser_actions_context_menu_min_padding;
            public static int compat_button_inset_horizontal_material;
            public static int compat_button_inset_vertical_material;
            public static int compat_button_padding_horizontal_material;
            public static int compat_button_padding_vertical_material;
            public static int compat_control_corner_material;
            public static int compat_notification_large_icon_max_height;
            public static int compat_notification_large_icon_max_width;
            public static int notification_action_icon_size;
            public static int notification_action_text_size;
            public static int notification_big_circle_margin;
            public static int notification_content_margin_start;
            public static int notification_large_icon_height;
            public static int notification_large_icon_width;
            public static int notification_main_column_padding_top;
            public static int notification_media_narrow_margin;
            public static int notification_right_icon_size;
            public static int notification_right_side_padding_top;
            public static int notification_small_icon_background_padding;
            public static int notification_small_icon_size_as_large;
            public static int notification_subtext_size;
            public static int notification_top_pad;
            public static int notification_top_pad_large_text;
        }
        public partial class Drawable
        {
            public static int notification_action_background;
            public static int notification_bg;
            public static int notification_bg_low;
            public static int notification_bg_low_normal;
            public static int notification_bg_low_pressed;
            public static int notification_bg_normal;
            public static int notification_bg_normal_pressed;
            public static int notification_icon_background;
            public static int notification_template_icon_bg;
            public static int notification_template_icon_low_bg;
            public static int notification_tile_bg;
            public static int notify_panel_notification_icon_bg;
        }
        public partial class Id
        {
            public static int action_container;
            public static int action_divider;
            public static int action_image;
            public static int action_text;
            public static int actions;
            public static int all;
            public static int async;
            public static int blocking;
            public static int bottom;
            public static int browser_actions_header_text;
            public static int browser_actions_menu_item_icon;
            public static int browser_actions_menu_item_text;
            public static int browser_actions_menu_items;
            public static int browser_actions_menu_view;
            public static int center;
            public static int center_horizontal;
            public static int center_vertical;
            public static int chronometer;
            public static int clip_horizontal;
            public static int clip_vertical;
            public static int end;
            public static int fill;
            public static int fill_horizontal;
            public static int fill_vertical;
            public static int forever;
            public static int icon;
            public static int icon_group;
            public static int info;
            public static int italic;
            public static int left;
            public static int line1;
            public static int line3;
            public static int none;
            public static int normal;
            public static int notification_background;
            public static int notification_main_column;
            public static int notification_main_column_container;
            public static int right;
            public static int right_icon;
            public static int right_side;
            public static int start;
            public static int tag_transition_group;
            public static int tag_unhandled_key_event_manager;
            public static int tag_unhandled_key_listeners;
            public static int text;
            public static int text2;
            public static int time;
            public static int title;
            public static int top;
        }
        public partial class Integer
        {
            public static int status_bar_notification_info_maxnum;
        }
        public partial class Layout
        {
            public static int browser_actions_context_menu_page;
            public static int browser_actions_context_menu_row;
            public static int notification_action;
            public static int notification_action_tombstone;
            public static int notification_template_custom_big;
            public static int notification_template_icon_group;
            public static int notification_template_part_chronometer;
            public static int notification_template_part_time;
        }
        public partial class String
        {
            public static int status_bar_notification_info_overflow;
        }
        public partial class Style
        {
            public static int TextAppearance_Compat_Notification;
            public static int TextAppearance_Compat_Notification_Info;
            public static int TextAppearance_Compat_Notification_Line2;
            public static int TextAppearance_Compat_Notification_Time;
            public static int TextAppearance_Compat_Notification_Title;
            public static int Widget_Compat_NotificationActionContainer;
            public static int Widget_Compat_NotificationActionText;
            public static int Widget_Support_CoordinatorLayout;
        }
        public partial class Styleable
        {
            public static int[] ColorStateListItem;
            public static int ColorStateListItem_alpha;
            public static int ColorStateListItem_android_alpha;
            public static int ColorStateListItem_android_color;
            public static int[] CoordinatorLayout;
            public static int[] CoordinatorLayout_Layout;
            public static int CoordinatorLayout_Layout_android_layout_gravity;
            public static int CoordinatorLayout_Layout_layout_anchor;
            public static int CoordinatorLayout_Layout_layout_anchorGravity;
            public static int CoordinatorLayout_Layout_layout_behavior;
            public static int CoordinatorLayout_Layout_layout_dodgeInsetEdges;
            public static int CoordinatorLayout_Layout_layout_insetEdge;
            public static int CoordinatorLayout_Layout_layout_keyline;
            public static int CoordinatorLayout_keylines;
            public static int CoordinatorLayout_statusBarBackground;
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int FontFamilyFont_android_font;
            public static int FontFamilyFont_android_fontStyle;
            public static int FontFamilyFont_android_fontVariationSettings;
            public static int FontFamilyFont_android_fontWeight;
            public static int FontFamilyFont_android_ttcIndex;
            public static int FontFamilyFont_font;
            public static int FontFamilyFont_fontStyle;
            public static int FontFamilyFont_fontVariationSettings;
            public static int FontFamilyFont_fontWeight;
            public static int FontFamilyFont_ttcIndex;
            public static int FontFamily_fontProviderAuthority;
            public static int FontFamily_fontProviderCerts;
            public static int FontFamily_fontProviderFetchStrategy;
            public static int FontFamily_fontProviderFetchTimeout;
            public static int FontFamily_fontProviderPackage;
            public static int FontFamily_fontProviderQuery;
            public static int[] GradientColor;
            public static int[] GradientColorItem;
            public static int GradientColorItem_android_color;
            public static int GradientColorItem_android_offset;
            public static int GradientColor_android_centerColor;
            public static int GradientColor_android_centerX;
            public static int GradientColor_android_centerY;
            public static int GradientColor_android_endColor;
            public static int GradientColor_android_endX;
            public static int GradientColor_android_endY;
            public static int GradientColor_android_gradientRadius;
            public static int GradientColor_android_startColor;
            public static int GradientColor_android_startX;
            public static int GradientColor_android_startY;
            public static int GradientColor_android_tileMode;
            public static int GradientColor_android_type;
        }
        public partial class Xml
        {
            public static int xamarin_essentials_fileprovider_file_paths;
        }
    }
}
