#pragma warning disable 1591

namespace LanriLio.Droid {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public Resource() {
        }
        
        public class Attribute {
            
            // aapt resource value: 0x7f01000f
            public static int alpha = 2130771983;
            
            // aapt resource value: 0x7f010003
            public static int buttonSize = 2130771971;
            
            // aapt resource value: 0x7f010002
            public static int circleCrop = 2130771970;
            
            // aapt resource value: 0x7f010004
            public static int colorScheme = 2130771972;
            
            // aapt resource value: 0x7f010006
            public static int coordinatorLayoutStyle = 2130771974;
            
            // aapt resource value: 0x7f010017
            public static int font = 2130771991;
            
            // aapt resource value: 0x7f010010
            public static int fontProviderAuthority = 2130771984;
            
            // aapt resource value: 0x7f010013
            public static int fontProviderCerts = 2130771987;
            
            // aapt resource value: 0x7f010014
            public static int fontProviderFetchStrategy = 2130771988;
            
            // aapt resource value: 0x7f010015
            public static int fontProviderFetchTimeout = 2130771989;
            
            // aapt resource value: 0x7f010011
            public static int fontProviderPackage = 2130771985;
            
            // aapt resource value: 0x7f010012
            public static int fontProviderQuery = 2130771986;
            
            // aapt resource value: 0x7f010016
            public static int fontStyle = 2130771990;
            
            // aapt resource value: 0x7f010019
            public static int fontVariationSettings = 2130771993;
            
            // aapt resource value: 0x7f010018
            public static int fontWeight = 2130771992;
            
            // aapt resource value: 0x7f010001
            public static int imageAspectRatio = 2130771969;
            
            // aapt resource value: 0x7f010000
            public static int imageAspectRatioAdjust = 2130771968;
            
            // aapt resource value: 0x7f010007
            public static int keylines = 2130771975;
            
            // aapt resource value: 0x7f01000a
            public static int layout_anchor = 2130771978;
            
            // aapt resource value: 0x7f01000c
            public static int layout_anchorGravity = 2130771980;
            
            // aapt resource value: 0x7f010009
            public static int layout_behavior = 2130771977;
            
            // aapt resource value: 0x7f01000e
            public static int layout_dodgeInsetEdges = 2130771982;
            
            // aapt resource value: 0x7f01000d
            public static int layout_insetEdge = 2130771981;
            
            // aapt resource value: 0x7f01000b
            public static int layout_keyline = 2130771979;
            
            // aapt resource value: 0x7f010005
            public static int scopeUris = 2130771973;
            
            // aapt resource value: 0x7f010008
            public static int statusBarBackground = 2130771976;
            
            // aapt resource value: 0x7f01001a
            public static int ttcIndex = 2130771994;
            
            static Attribute() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Attribute() {
            }
        }
        
        public class Color {
            
            // aapt resource value: 0x7f07000b
            public static int browser_actions_bg_grey = 2131165195;
            
            // aapt resource value: 0x7f07000c
            public static int browser_actions_divider_color = 2131165196;
            
            // aapt resource value: 0x7f07000d
            public static int browser_actions_text_color = 2131165197;
            
            // aapt resource value: 0x7f07000e
            public static int browser_actions_title_color = 2131165198;
            
            // aapt resource value: 0x7f07001d
            public static int common_google_signin_btn_text_dark = 2131165213;
            
            // aapt resource value: 0x7f070000
            public static int common_google_signin_btn_text_dark_default = 2131165184;
            
            // aapt resource value: 0x7f070001
            public static int common_google_signin_btn_text_dark_disabled = 2131165185;
            
            // aapt resource value: 0x7f070002
            public static int common_google_signin_btn_text_dark_focused = 2131165186;
            
            // aapt resource value: 0x7f070003
            public static int common_google_signin_btn_text_dark_pressed = 2131165187;
            
            // aapt resource value: 0x7f07001e
            public static int common_google_signin_btn_text_light = 2131165214;
            
            // aapt resource value: 0x7f070004
            public static int common_google_signin_btn_text_light_default = 2131165188;
            
            // aapt resource value: 0x7f070005
            public static int common_google_signin_btn_text_light_disabled = 2131165189;
            
            // aapt resource value: 0x7f070006
            public static int common_google_signin_btn_text_light_focused = 2131165190;
            
            // aapt resource value: 0x7f070007
            public static int common_google_signin_btn_text_light_pressed = 2131165191;
            
            // aapt resource value: 0x7f07001f
            public static int common_google_signin_btn_tint = 2131165215;
            
            // aapt resource value: 0x7f070013
            public static int hockeyapp_background_header = 2131165203;
            
            // aapt resource value: 0x7f070014
            public static int hockeyapp_background_light = 2131165204;
            
            // aapt resource value: 0x7f070015
            public static int hockeyapp_background_white = 2131165205;
            
            // aapt resource value: 0x7f070016
            public static int hockeyapp_button_background = 2131165206;
            
            // aapt resource value: 0x7f070017
            public static int hockeyapp_button_background_pressed = 2131165207;
            
            // aapt resource value: 0x7f070018
            public static int hockeyapp_button_background_selected = 2131165208;
            
            // aapt resource value: 0x7f070019
            public static int hockeyapp_text_black = 2131165209;
            
            // aapt resource value: 0x7f07001a
            public static int hockeyapp_text_light = 2131165210;
            
            // aapt resource value: 0x7f07001b
            public static int hockeyapp_text_normal = 2131165211;
            
            // aapt resource value: 0x7f07001c
            public static int hockeyapp_text_white = 2131165212;
            
            // aapt resource value: 0x7f07000f
            public static int notification_action_color_filter = 2131165199;
            
            // aapt resource value: 0x7f070010
            public static int notification_icon_bg_color = 2131165200;
            
            // aapt resource value: 0x7f070008
            public static int notification_material_background_media_default_color = 2131165192;
            
            // aapt resource value: 0x7f070009
            public static int primary_text_default_material_dark = 2131165193;
            
            // aapt resource value: 0x7f070011
            public static int ripple_material_light = 2131165201;
            
            // aapt resource value: 0x7f07000a
            public static int secondary_text_default_material_dark = 2131165194;
            
            // aapt resource value: 0x7f070012
            public static int secondary_text_default_material_light = 2131165202;
            
            static Color() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Color() {
            }
        }
        
        public class Dimension {
            
            // aapt resource value: 0x7f090004
            public static int browser_actions_context_menu_max_width = 2131296260;
            
            // aapt resource value: 0x7f090005
            public static int browser_actions_context_menu_min_padding = 2131296261;
            
            // aapt resource value: 0x7f09000a
            public static int compat_button_inset_horizontal_material = 2131296266;
            
            // aapt resource value: 0x7f09000b
            public static int compat_button_inset_vertical_material = 2131296267;
            
            // aapt resource value: 0x7f09000c
            public static int compat_button_padding_horizontal_material = 2131296268;
            
            // aapt resource value: 0x7f09000d
            public static int compat_button_padding_vertical_material = 2131296269;
            
            // aapt resource value: 0x7f09000e
            public static int compat_control_corner_material = 2131296270;
            
            // aapt resource value: 0x7f09000f
            public static int compat_notification_large_icon_max_height = 2131296271;
            
            // aapt resource value: 0x7f090010
            public static int compat_notification_large_icon_max_width = 2131296272;
            
            // aapt resource value: 0x7f090011
            public static int notification_action_icon_size = 2131296273;
            
            // aapt resource value: 0x7f090012
            public static int notification_action_text_size = 2131296274;
            
            // aapt resource value: 0x7f090013
            public static int notification_big_circle_margin = 2131296275;
            
            // aapt resource value: 0x7f090007
            public static int notification_content_margin_start = 2131296263;
            
            // aapt resource value: 0x7f090014
            public static int notification_large_icon_height = 2131296276;
            
            // aapt resource value: 0x7f090015
            public static int notification_large_icon_width = 2131296277;
            
            // aapt resource value: 0x7f090008
            public static int notification_main_column_padding_top = 2131296264;
            
            // aapt resource value: 0x7f090009
            public static int notification_media_narrow_margin = 2131296265;
            
            // aapt resource value: 0x7f090016
            public static int notification_right_icon_size = 2131296278;
            
            // aapt resource value: 0x7f090006
            public static int notification_right_side_padding_top = 2131296262;
            
            // aapt resource value: 0x7f090017
            public static int notification_small_icon_background_padding = 2131296279;
            
            // aapt resource value: 0x7f090018
            public static int notification_small_icon_size_as_large = 2131296280;
            
            // aapt resource value: 0x7f090019
            public static int notification_subtext_size = 2131296281;
            
            // aapt resource value: 0x7f09001a
            public static int notification_top_pad = 2131296282;
            
            // aapt resource value: 0x7f09001b
            public static int notification_top_pad_large_text = 2131296283;
            
            // aapt resource value: 0x7f090000
            public static int subtitle_corner_radius = 2131296256;
            
            // aapt resource value: 0x7f090001
            public static int subtitle_outline_width = 2131296257;
            
            // aapt resource value: 0x7f090002
            public static int subtitle_shadow_offset = 2131296258;
            
            // aapt resource value: 0x7f090003
            public static int subtitle_shadow_radius = 2131296259;
            
            static Dimension() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Dimension() {
            }
        }
        
        public class Drawable {
            
            // aapt resource value: 0x7f020000
            public static int common_full_open_on_phone = 2130837504;
            
            // aapt resource value: 0x7f020001
            public static int common_google_signin_btn_icon_dark = 2130837505;
            
            // aapt resource value: 0x7f020002
            public static int common_google_signin_btn_icon_dark_focused = 2130837506;
            
            // aapt resource value: 0x7f020003
            public static int common_google_signin_btn_icon_dark_normal = 2130837507;
            
            // aapt resource value: 0x7f020004
            public static int common_google_signin_btn_icon_dark_normal_background = 2130837508;
            
            // aapt resource value: 0x7f020005
            public static int common_google_signin_btn_icon_disabled = 2130837509;
            
            // aapt resource value: 0x7f020006
            public static int common_google_signin_btn_icon_light = 2130837510;
            
            // aapt resource value: 0x7f020007
            public static int common_google_signin_btn_icon_light_focused = 2130837511;
            
            // aapt resource value: 0x7f020008
            public static int common_google_signin_btn_icon_light_normal = 2130837512;
            
            // aapt resource value: 0x7f020009
            public static int common_google_signin_btn_icon_light_normal_background = 2130837513;
            
            // aapt resource value: 0x7f02000a
            public static int common_google_signin_btn_text_dark = 2130837514;
            
            // aapt resource value: 0x7f02000b
            public static int common_google_signin_btn_text_dark_focused = 2130837515;
            
            // aapt resource value: 0x7f02000c
            public static int common_google_signin_btn_text_dark_normal = 2130837516;
            
            // aapt resource value: 0x7f02000d
            public static int common_google_signin_btn_text_dark_normal_background = 2130837517;
            
            // aapt resource value: 0x7f02000e
            public static int common_google_signin_btn_text_disabled = 2130837518;
            
            // aapt resource value: 0x7f02000f
            public static int common_google_signin_btn_text_light = 2130837519;
            
            // aapt resource value: 0x7f020010
            public static int common_google_signin_btn_text_light_focused = 2130837520;
            
            // aapt resource value: 0x7f020011
            public static int common_google_signin_btn_text_light_normal = 2130837521;
            
            // aapt resource value: 0x7f020012
            public static int common_google_signin_btn_text_light_normal_background = 2130837522;
            
            // aapt resource value: 0x7f020013
            public static int googleg_disabled_color_18 = 2130837523;
            
            // aapt resource value: 0x7f020014
            public static int googleg_standard_color_18 = 2130837524;
            
            // aapt resource value: 0x7f020015
            public static int hockeyapp_btn_background = 2130837525;
            
            // aapt resource value: 0x7f020016
            public static int ic_notification = 2130837526;
            
            // aapt resource value: 0x7f020017
            public static int notification_action_background = 2130837527;
            
            // aapt resource value: 0x7f020018
            public static int notification_bg = 2130837528;
            
            // aapt resource value: 0x7f020019
            public static int notification_bg_low = 2130837529;
            
            // aapt resource value: 0x7f02001a
            public static int notification_bg_low_normal = 2130837530;
            
            // aapt resource value: 0x7f02001b
            public static int notification_bg_low_pressed = 2130837531;
            
            // aapt resource value: 0x7f02001c
            public static int notification_bg_normal = 2130837532;
            
            // aapt resource value: 0x7f02001d
            public static int notification_bg_normal_pressed = 2130837533;
            
            // aapt resource value: 0x7f02001e
            public static int notification_icon_background = 2130837534;
            
            // aapt resource value: 0x7f020021
            public static int notification_template_icon_bg = 2130837537;
            
            // aapt resource value: 0x7f020022
            public static int notification_template_icon_low_bg = 2130837538;
            
            // aapt resource value: 0x7f02001f
            public static int notification_tile_bg = 2130837535;
            
            // aapt resource value: 0x7f020020
            public static int notify_panel_notification_icon_bg = 2130837536;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public class Id {
            
            // aapt resource value: 0x7f0a0049
            public static int action0 = 2131361865;
            
            // aapt resource value: 0x7f0a0046
            public static int action_container = 2131361862;
            
            // aapt resource value: 0x7f0a004d
            public static int action_divider = 2131361869;
            
            // aapt resource value: 0x7f0a0047
            public static int action_image = 2131361863;
            
            // aapt resource value: 0x7f0a0048
            public static int action_text = 2131361864;
            
            // aapt resource value: 0x7f0a0057
            public static int actions = 2131361879;
            
            // aapt resource value: 0x7f0a0008
            public static int adjust_height = 2131361800;
            
            // aapt resource value: 0x7f0a0009
            public static int adjust_width = 2131361801;
            
            // aapt resource value: 0x7f0a001f
            public static int all = 2131361823;
            
            // aapt resource value: 0x7f0a0020
            public static int @async = 2131361824;
            
            // aapt resource value: 0x7f0a000e
            public static int auto = 2131361806;
            
            // aapt resource value: 0x7f0a0021
            public static int blocking = 2131361825;
            
            // aapt resource value: 0x7f0a0011
            public static int bottom = 2131361809;
            
            // aapt resource value: 0x7f0a0026
            public static int browser_actions_header_text = 2131361830;
            
            // aapt resource value: 0x7f0a0028
            public static int browser_actions_menu_item_icon = 2131361832;
            
            // aapt resource value: 0x7f0a0029
            public static int browser_actions_menu_item_text = 2131361833;
            
            // aapt resource value: 0x7f0a0027
            public static int browser_actions_menu_items = 2131361831;
            
            // aapt resource value: 0x7f0a0025
            public static int browser_actions_menu_view = 2131361829;
            
            // aapt resource value: 0x7f0a0037
            public static int button_add_response = 2131361847;
            
            // aapt resource value: 0x7f0a0032
            public static int button_attachment = 2131361842;
            
            // aapt resource value: 0x7f0a003c
            public static int button_login = 2131361852;
            
            // aapt resource value: 0x7f0a0038
            public static int button_refresh = 2131361848;
            
            // aapt resource value: 0x7f0a0033
            public static int button_send = 2131361843;
            
            // aapt resource value: 0x7f0a0040
            public static int button_update = 2131361856;
            
            // aapt resource value: 0x7f0a004a
            public static int cancel_action = 2131361866;
            
            // aapt resource value: 0x7f0a0012
            public static int center = 2131361810;
            
            // aapt resource value: 0x7f0a0013
            public static int center_horizontal = 2131361811;
            
            // aapt resource value: 0x7f0a0014
            public static int center_vertical = 2131361812;
            
            // aapt resource value: 0x7f0a0052
            public static int chronometer = 2131361874;
            
            // aapt resource value: 0x7f0a0015
            public static int clip_horizontal = 2131361813;
            
            // aapt resource value: 0x7f0a0016
            public static int clip_vertical = 2131361814;
            
            // aapt resource value: 0x7f0a000f
            public static int dark = 2131361807;
            
            // aapt resource value: 0x7f0a0017
            public static int end = 2131361815;
            
            // aapt resource value: 0x7f0a0059
            public static int end_padder = 2131361881;
            
            // aapt resource value: 0x7f0a0018
            public static int fill = 2131361816;
            
            // aapt resource value: 0x7f0a0019
            public static int fill_horizontal = 2131361817;
            
            // aapt resource value: 0x7f0a001a
            public static int fill_vertical = 2131361818;
            
            // aapt resource value: 0x7f0a0022
            public static int forever = 2131361826;
            
            // aapt resource value: 0x7f0a0054
            public static int icon = 2131361876;
            
            // aapt resource value: 0x7f0a0058
            public static int icon_group = 2131361880;
            
            // aapt resource value: 0x7f0a000b
            public static int icon_only = 2131361803;
            
            // aapt resource value: 0x7f0a0053
            public static int info = 2131361875;
            
            // aapt resource value: 0x7f0a002e
            public static int input_email = 2131361838;
            
            // aapt resource value: 0x7f0a0030
            public static int input_message = 2131361840;
            
            // aapt resource value: 0x7f0a002d
            public static int input_name = 2131361837;
            
            // aapt resource value: 0x7f0a003b
            public static int input_password = 2131361851;
            
            // aapt resource value: 0x7f0a002f
            public static int input_subject = 2131361839;
            
            // aapt resource value: 0x7f0a0023
            public static int italic = 2131361827;
            
            // aapt resource value: 0x7f0a0042
            public static int label_author = 2131361858;
            
            // aapt resource value: 0x7f0a0043
            public static int label_date = 2131361859;
            
            // aapt resource value: 0x7f0a0035
            public static int label_last_updated = 2131361845;
            
            // aapt resource value: 0x7f0a002a
            public static int label_message = 2131361834;
            
            // aapt resource value: 0x7f0a0044
            public static int label_text = 2131361860;
            
            // aapt resource value: 0x7f0a003e
            public static int label_title = 2131361854;
            
            // aapt resource value: 0x7f0a003f
            public static int label_version = 2131361855;
            
            // aapt resource value: 0x7f0a001b
            public static int left = 2131361819;
            
            // aapt resource value: 0x7f0a0010
            public static int light = 2131361808;
            
            // aapt resource value: 0x7f0a0000
            public static int line1 = 2131361792;
            
            // aapt resource value: 0x7f0a0001
            public static int line3 = 2131361793;
            
            // aapt resource value: 0x7f0a0045
            public static int list_attachments = 2131361861;
            
            // aapt resource value: 0x7f0a0039
            public static int list_feedback_messages = 2131361849;
            
            // aapt resource value: 0x7f0a004c
            public static int media_actions = 2131361868;
            
            // aapt resource value: 0x7f0a000a
            public static int none = 2131361802;
            
            // aapt resource value: 0x7f0a0024
            public static int normal = 2131361828;
            
            // aapt resource value: 0x7f0a0056
            public static int notification_background = 2131361878;
            
            // aapt resource value: 0x7f0a004f
            public static int notification_main_column = 2131361871;
            
            // aapt resource value: 0x7f0a004e
            public static int notification_main_column_container = 2131361870;
            
            // aapt resource value: 0x7f0a001c
            public static int right = 2131361820;
            
            // aapt resource value: 0x7f0a0055
            public static int right_icon = 2131361877;
            
            // aapt resource value: 0x7f0a0050
            public static int right_side = 2131361872;
            
            // aapt resource value: 0x7f0a000c
            public static int standard = 2131361804;
            
            // aapt resource value: 0x7f0a001d
            public static int start = 2131361821;
            
            // aapt resource value: 0x7f0a004b
            public static int status_bar_latest_event_content = 2131361867;
            
            // aapt resource value: 0x7f0a0002
            public static int tag_transition_group = 2131361794;
            
            // aapt resource value: 0x7f0a0003
            public static int tag_unhandled_key_event_manager = 2131361795;
            
            // aapt resource value: 0x7f0a0004
            public static int tag_unhandled_key_listeners = 2131361796;
            
            // aapt resource value: 0x7f0a0005
            public static int text = 2131361797;
            
            // aapt resource value: 0x7f0a0006
            public static int text2 = 2131361798;
            
            // aapt resource value: 0x7f0a003a
            public static int text_headline = 2131361850;
            
            // aapt resource value: 0x7f0a0051
            public static int time = 2131361873;
            
            // aapt resource value: 0x7f0a0007
            public static int title = 2131361799;
            
            // aapt resource value: 0x7f0a001e
            public static int top = 2131361822;
            
            // aapt resource value: 0x7f0a003d
            public static int view_header = 2131361853;
            
            // aapt resource value: 0x7f0a0041
            public static int web_update_details = 2131361857;
            
            // aapt resource value: 0x7f0a000d
            public static int wide = 2131361805;
            
            // aapt resource value: 0x7f0a0031
            public static int wrapper_attachments = 2131361841;
            
            // aapt resource value: 0x7f0a002c
            public static int wrapper_feedback = 2131361836;
            
            // aapt resource value: 0x7f0a002b
            public static int wrapper_feedback_scroll = 2131361835;
            
            // aapt resource value: 0x7f0a0034
            public static int wrapper_messages = 2131361844;
            
            // aapt resource value: 0x7f0a0036
            public static int wrapper_messages_buttons = 2131361846;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public class Integer {
            
            // aapt resource value: 0x7f050001
            public static int cancel_button_image_alpha = 2131034113;
            
            // aapt resource value: 0x7f050000
            public static int google_play_services_version = 2131034112;
            
            // aapt resource value: 0x7f050002
            public static int status_bar_notification_info_maxnum = 2131034114;
            
            static Integer() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Integer() {
            }
        }
        
        public class Layout {
            
            // aapt resource value: 0x7f030000
            public static int browser_actions_context_menu_page = 2130903040;
            
            // aapt resource value: 0x7f030001
            public static int browser_actions_context_menu_row = 2130903041;
            
            // aapt resource value: 0x7f030002
            public static int hockeyapp_activity_expiry_info = 2130903042;
            
            // aapt resource value: 0x7f030003
            public static int hockeyapp_activity_feedback = 2130903043;
            
            // aapt resource value: 0x7f030004
            public static int hockeyapp_activity_login = 2130903044;
            
            // aapt resource value: 0x7f030005
            public static int hockeyapp_fragment_update = 2130903045;
            
            // aapt resource value: 0x7f030006
            public static int hockeyapp_view_feedback_message = 2130903046;
            
            // aapt resource value: 0x7f030007
            public static int notification_action = 2130903047;
            
            // aapt resource value: 0x7f030008
            public static int notification_action_tombstone = 2130903048;
            
            // aapt resource value: 0x7f030009
            public static int notification_media_action = 2130903049;
            
            // aapt resource value: 0x7f03000a
            public static int notification_media_cancel_action = 2130903050;
            
            // aapt resource value: 0x7f03000b
            public static int notification_template_big_media = 2130903051;
            
            // aapt resource value: 0x7f03000c
            public static int notification_template_big_media_custom = 2130903052;
            
            // aapt resource value: 0x7f03000d
            public static int notification_template_big_media_narrow = 2130903053;
            
            // aapt resource value: 0x7f03000e
            public static int notification_template_big_media_narrow_custom = 2130903054;
            
            // aapt resource value: 0x7f03000f
            public static int notification_template_custom_big = 2130903055;
            
            // aapt resource value: 0x7f030010
            public static int notification_template_icon_group = 2130903056;
            
            // aapt resource value: 0x7f030011
            public static int notification_template_lines_media = 2130903057;
            
            // aapt resource value: 0x7f030012
            public static int notification_template_media = 2130903058;
            
            // aapt resource value: 0x7f030013
            public static int notification_template_media_custom = 2130903059;
            
            // aapt resource value: 0x7f030014
            public static int notification_template_part_chronometer = 2130903060;
            
            // aapt resource value: 0x7f030015
            public static int notification_template_part_time = 2130903061;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public class String {
            
            // aapt resource value: 0x7f060001
            public static int common_google_play_services_enable_button = 2131099649;
            
            // aapt resource value: 0x7f060002
            public static int common_google_play_services_enable_text = 2131099650;
            
            // aapt resource value: 0x7f060003
            public static int common_google_play_services_enable_title = 2131099651;
            
            // aapt resource value: 0x7f060004
            public static int common_google_play_services_install_button = 2131099652;
            
            // aapt resource value: 0x7f060005
            public static int common_google_play_services_install_text = 2131099653;
            
            // aapt resource value: 0x7f060006
            public static int common_google_play_services_install_title = 2131099654;
            
            // aapt resource value: 0x7f060007
            public static int common_google_play_services_notification_ticker = 2131099655;
            
            // aapt resource value: 0x7f060000
            public static int common_google_play_services_unknown_issue = 2131099648;
            
            // aapt resource value: 0x7f060008
            public static int common_google_play_services_unsupported_text = 2131099656;
            
            // aapt resource value: 0x7f060009
            public static int common_google_play_services_update_button = 2131099657;
            
            // aapt resource value: 0x7f06000a
            public static int common_google_play_services_update_text = 2131099658;
            
            // aapt resource value: 0x7f06000b
            public static int common_google_play_services_update_title = 2131099659;
            
            // aapt resource value: 0x7f06000c
            public static int common_google_play_services_updating_text = 2131099660;
            
            // aapt resource value: 0x7f06000d
            public static int common_google_play_services_wear_update_text = 2131099661;
            
            // aapt resource value: 0x7f06000e
            public static int common_open_on_phone = 2131099662;
            
            // aapt resource value: 0x7f06000f
            public static int common_signin_button_text = 2131099663;
            
            // aapt resource value: 0x7f060010
            public static int common_signin_button_text_long = 2131099664;
            
            // aapt resource value: 0x7f060011
            public static int fcm_fallback_notification_channel_label = 2131099665;
            
            // aapt resource value: 0x7f060014
            public static int hockeyapp_crash_dialog_app_name_fallback = 2131099668;
            
            // aapt resource value: 0x7f060015
            public static int hockeyapp_crash_dialog_message = 2131099669;
            
            // aapt resource value: 0x7f060016
            public static int hockeyapp_crash_dialog_negative_button = 2131099670;
            
            // aapt resource value: 0x7f060017
            public static int hockeyapp_crash_dialog_neutral_button = 2131099671;
            
            // aapt resource value: 0x7f060018
            public static int hockeyapp_crash_dialog_positive_button = 2131099672;
            
            // aapt resource value: 0x7f060019
            public static int hockeyapp_crash_dialog_title = 2131099673;
            
            // aapt resource value: 0x7f06001a
            public static int hockeyapp_dialog_error_message = 2131099674;
            
            // aapt resource value: 0x7f06001b
            public static int hockeyapp_dialog_error_title = 2131099675;
            
            // aapt resource value: 0x7f06001c
            public static int hockeyapp_dialog_positive_button = 2131099676;
            
            // aapt resource value: 0x7f06001d
            public static int hockeyapp_download_failed_dialog_message = 2131099677;
            
            // aapt resource value: 0x7f06001e
            public static int hockeyapp_download_failed_dialog_negative_button = 2131099678;
            
            // aapt resource value: 0x7f06001f
            public static int hockeyapp_download_failed_dialog_positive_button = 2131099679;
            
            // aapt resource value: 0x7f060020
            public static int hockeyapp_download_failed_dialog_title = 2131099680;
            
            // aapt resource value: 0x7f060021
            public static int hockeyapp_error_install_form_unknown_sources_disabled = 2131099681;
            
            // aapt resource value: 0x7f060022
            public static int hockeyapp_error_no_external_storage_permission = 2131099682;
            
            // aapt resource value: 0x7f060023
            public static int hockeyapp_error_no_network_message = 2131099683;
            
            // aapt resource value: 0x7f060024
            public static int hockeyapp_expiry_info_text = 2131099684;
            
            // aapt resource value: 0x7f060025
            public static int hockeyapp_expiry_info_title = 2131099685;
            
            // aapt resource value: 0x7f060026
            public static int hockeyapp_feedback_attach_file = 2131099686;
            
            // aapt resource value: 0x7f060027
            public static int hockeyapp_feedback_attach_picture = 2131099687;
            
            // aapt resource value: 0x7f060028
            public static int hockeyapp_feedback_attachment_added = 2131099688;
            
            // aapt resource value: 0x7f060029
            public static int hockeyapp_feedback_attachment_button_text = 2131099689;
            
            // aapt resource value: 0x7f06002a
            public static int hockeyapp_feedback_attachment_error = 2131099690;
            
            // aapt resource value: 0x7f06002b
            public static int hockeyapp_feedback_attachment_loading = 2131099691;
            
            // aapt resource value: 0x7f06002c
            public static int hockeyapp_feedback_attachment_remove_description = 2131099692;
            
            // aapt resource value: 0x7f06002d
            public static int hockeyapp_feedback_attachment_removed = 2131099693;
            
            // aapt resource value: 0x7f06002e
            public static int hockeyapp_feedback_email_hint = 2131099694;
            
            // aapt resource value: 0x7f06002f
            public static int hockeyapp_feedback_email_hint_required = 2131099695;
            
            // aapt resource value: 0x7f060030
            public static int hockeyapp_feedback_fetching_feedback_text = 2131099696;
            
            // aapt resource value: 0x7f060031
            public static int hockeyapp_feedback_last_updated_text = 2131099697;
            
            // aapt resource value: 0x7f060032
            public static int hockeyapp_feedback_max_attachments_allowed = 2131099698;
            
            // aapt resource value: 0x7f060033
            public static int hockeyapp_feedback_message_hint = 2131099699;
            
            // aapt resource value: 0x7f060034
            public static int hockeyapp_feedback_message_hint_required = 2131099700;
            
            // aapt resource value: 0x7f060035
            public static int hockeyapp_feedback_name_hint = 2131099701;
            
            // aapt resource value: 0x7f060036
            public static int hockeyapp_feedback_name_hint_required = 2131099702;
            
            // aapt resource value: 0x7f060037
            public static int hockeyapp_feedback_new_answer_notification_message = 2131099703;
            
            // aapt resource value: 0x7f060068
            public static int hockeyapp_feedback_notification_channel = 2131099752;
            
            // aapt resource value: 0x7f060038
            public static int hockeyapp_feedback_notification_title = 2131099704;
            
            // aapt resource value: 0x7f060039
            public static int hockeyapp_feedback_refresh_button_text = 2131099705;
            
            // aapt resource value: 0x7f06003a
            public static int hockeyapp_feedback_response_button_text = 2131099706;
            
            // aapt resource value: 0x7f06003b
            public static int hockeyapp_feedback_screenshot_fail = 2131099707;
            
            // aapt resource value: 0x7f06003c
            public static int hockeyapp_feedback_screenshot_notification_message = 2131099708;
            
            // aapt resource value: 0x7f06003d
            public static int hockeyapp_feedback_select_file = 2131099709;
            
            // aapt resource value: 0x7f06003e
            public static int hockeyapp_feedback_select_picture = 2131099710;
            
            // aapt resource value: 0x7f06003f
            public static int hockeyapp_feedback_send_button_text = 2131099711;
            
            // aapt resource value: 0x7f060040
            public static int hockeyapp_feedback_send_generic_error = 2131099712;
            
            // aapt resource value: 0x7f060041
            public static int hockeyapp_feedback_send_network_error = 2131099713;
            
            // aapt resource value: 0x7f060042
            public static int hockeyapp_feedback_sending_feedback_text = 2131099714;
            
            // aapt resource value: 0x7f060043
            public static int hockeyapp_feedback_sent_toast = 2131099715;
            
            // aapt resource value: 0x7f060044
            public static int hockeyapp_feedback_subject_hint = 2131099716;
            
            // aapt resource value: 0x7f060045
            public static int hockeyapp_feedback_subject_hint_required = 2131099717;
            
            // aapt resource value: 0x7f060046
            public static int hockeyapp_feedback_title = 2131099718;
            
            // aapt resource value: 0x7f060047
            public static int hockeyapp_feedback_validate_email_empty = 2131099719;
            
            // aapt resource value: 0x7f060048
            public static int hockeyapp_feedback_validate_email_error = 2131099720;
            
            // aapt resource value: 0x7f060049
            public static int hockeyapp_feedback_validate_name_error = 2131099721;
            
            // aapt resource value: 0x7f06004a
            public static int hockeyapp_feedback_validate_subject_error = 2131099722;
            
            // aapt resource value: 0x7f06004b
            public static int hockeyapp_feedback_validate_text_error = 2131099723;
            
            // aapt resource value: 0x7f06004c
            public static int hockeyapp_login_email_hint_required = 2131099724;
            
            // aapt resource value: 0x7f06004d
            public static int hockeyapp_login_headline_text = 2131099725;
            
            // aapt resource value: 0x7f06004e
            public static int hockeyapp_login_headline_text_email_only = 2131099726;
            
            // aapt resource value: 0x7f06004f
            public static int hockeyapp_login_login_button_text = 2131099727;
            
            // aapt resource value: 0x7f060050
            public static int hockeyapp_login_missing_credentials_toast = 2131099728;
            
            // aapt resource value: 0x7f060051
            public static int hockeyapp_login_password_hint_required = 2131099729;
            
            // aapt resource value: 0x7f060052
            public static int hockeyapp_paint_dialog_message = 2131099730;
            
            // aapt resource value: 0x7f060053
            public static int hockeyapp_paint_dialog_negative_button = 2131099731;
            
            // aapt resource value: 0x7f060054
            public static int hockeyapp_paint_dialog_neutral_button = 2131099732;
            
            // aapt resource value: 0x7f060055
            public static int hockeyapp_paint_dialog_positive_button = 2131099733;
            
            // aapt resource value: 0x7f060056
            public static int hockeyapp_paint_indicator_toast = 2131099734;
            
            // aapt resource value: 0x7f060057
            public static int hockeyapp_paint_menu_clear = 2131099735;
            
            // aapt resource value: 0x7f060058
            public static int hockeyapp_paint_menu_save = 2131099736;
            
            // aapt resource value: 0x7f060059
            public static int hockeyapp_paint_menu_undo = 2131099737;
            
            // aapt resource value: 0x7f06005a
            public static int hockeyapp_update_already_installed = 2131099738;
            
            // aapt resource value: 0x7f06005b
            public static int hockeyapp_update_button = 2131099739;
            
            // aapt resource value: 0x7f06005c
            public static int hockeyapp_update_dialog_message = 2131099740;
            
            // aapt resource value: 0x7f06005d
            public static int hockeyapp_update_dialog_negative_button = 2131099741;
            
            // aapt resource value: 0x7f06005e
            public static int hockeyapp_update_dialog_positive_button = 2131099742;
            
            // aapt resource value: 0x7f06005f
            public static int hockeyapp_update_dialog_title = 2131099743;
            
            // aapt resource value: 0x7f060060
            public static int hockeyapp_update_loading = 2131099744;
            
            // aapt resource value: 0x7f060061
            public static int hockeyapp_update_mandatory_toast = 2131099745;
            
            // aapt resource value: 0x7f060062
            public static int hockeyapp_update_newest_version = 2131099746;
            
            // aapt resource value: 0x7f060063
            public static int hockeyapp_update_no_info = 2131099747;
            
            // aapt resource value: 0x7f060064
            public static int hockeyapp_update_restore = 2131099748;
            
            // aapt resource value: 0x7f060065
            public static int hockeyapp_update_title = 2131099749;
            
            // aapt resource value: 0x7f060066
            public static int hockeyapp_update_unknown_size = 2131099750;
            
            // aapt resource value: 0x7f060067
            public static int hockeyapp_update_version = 2131099751;
            
            // aapt resource value: 0x7f060069
            public static int hockeyapp_update_version_details_label = 2131099753;
            
            // aapt resource value: 0x7f060013
            public static int library_name = 2131099667;
            
            // aapt resource value: 0x7f060012
            public static int status_bar_notification_info_overflow = 2131099666;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
        
        public class Style {
            
            // aapt resource value: 0x7f08000d
            public static int HockeyApp_ButtonStyle = 2131230733;
            
            // aapt resource value: 0x7f08000e
            public static int HockeyApp_EditTextStyle = 2131230734;
            
            // aapt resource value: 0x7f08000f
            public static int HockeyApp_SingleLineInputStyle = 2131230735;
            
            // aapt resource value: 0x7f080006
            public static int TextAppearance_Compat_Notification = 2131230726;
            
            // aapt resource value: 0x7f080007
            public static int TextAppearance_Compat_Notification_Info = 2131230727;
            
            // aapt resource value: 0x7f080000
            public static int TextAppearance_Compat_Notification_Info_Media = 2131230720;
            
            // aapt resource value: 0x7f08000c
            public static int TextAppearance_Compat_Notification_Line2 = 2131230732;
            
            // aapt resource value: 0x7f080004
            public static int TextAppearance_Compat_Notification_Line2_Media = 2131230724;
            
            // aapt resource value: 0x7f080001
            public static int TextAppearance_Compat_Notification_Media = 2131230721;
            
            // aapt resource value: 0x7f080008
            public static int TextAppearance_Compat_Notification_Time = 2131230728;
            
            // aapt resource value: 0x7f080002
            public static int TextAppearance_Compat_Notification_Time_Media = 2131230722;
            
            // aapt resource value: 0x7f080009
            public static int TextAppearance_Compat_Notification_Title = 2131230729;
            
            // aapt resource value: 0x7f080003
            public static int TextAppearance_Compat_Notification_Title_Media = 2131230723;
            
            // aapt resource value: 0x7f08000a
            public static int Widget_Compat_NotificationActionContainer = 2131230730;
            
            // aapt resource value: 0x7f08000b
            public static int Widget_Compat_NotificationActionText = 2131230731;
            
            // aapt resource value: 0x7f080005
            public static int Widget_Support_CoordinatorLayout = 2131230725;
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        public class Xml {
            
            // aapt resource value: 0x7f040000
            public static int xamarin_essentials_fileprovider_file_paths = 2130968576;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
        
        public class Styleable {
            
            // aapt resource value: { 0x010101A5,0x0101031F,0x7f01000f }
            public static int[] ColorStateListItem = new int[] {
                    16843173,
                    16843551,
                    2130771983};
            
            // aapt resource value: 2
            public static int ColorStateListItem_alpha = 2;
            
            // aapt resource value: 1
            public static int ColorStateListItem_android_alpha = 1;
            
            // aapt resource value: 0
            public static int ColorStateListItem_android_color = 0;
            
            // aapt resource value: { 0x7f010007,0x7f010008 }
            public static int[] CoordinatorLayout = new int[] {
                    2130771975,
                    2130771976};
            
            // aapt resource value: 0
            public static int CoordinatorLayout_keylines = 0;
            
            // aapt resource value: 1
            public static int CoordinatorLayout_statusBarBackground = 1;
            
            // aapt resource value: { 0x010100B3,0x7f010009,0x7f01000a,0x7f01000b,0x7f01000c,0x7f01000d,0x7f01000e }
            public static int[] CoordinatorLayout_Layout = new int[] {
                    16842931,
                    2130771977,
                    2130771978,
                    2130771979,
                    2130771980,
                    2130771981,
                    2130771982};
            
            // aapt resource value: 0
            public static int CoordinatorLayout_Layout_android_layout_gravity = 0;
            
            // aapt resource value: 2
            public static int CoordinatorLayout_Layout_layout_anchor = 2;
            
            // aapt resource value: 4
            public static int CoordinatorLayout_Layout_layout_anchorGravity = 4;
            
            // aapt resource value: 1
            public static int CoordinatorLayout_Layout_layout_behavior = 1;
            
            // aapt resource value: 6
            public static int CoordinatorLayout_Layout_layout_dodgeInsetEdges = 6;
            
            // aapt resource value: 5
            public static int CoordinatorLayout_Layout_layout_insetEdge = 5;
            
            // aapt resource value: 3
            public static int CoordinatorLayout_Layout_layout_keyline = 3;
            
            // aapt resource value: { 0x7f010010,0x7f010011,0x7f010012,0x7f010013,0x7f010014,0x7f010015 }
            public static int[] FontFamily = new int[] {
                    2130771984,
                    2130771985,
                    2130771986,
                    2130771987,
                    2130771988,
                    2130771989};
            
            // aapt resource value: 0
            public static int FontFamily_fontProviderAuthority = 0;
            
            // aapt resource value: 3
            public static int FontFamily_fontProviderCerts = 3;
            
            // aapt resource value: 4
            public static int FontFamily_fontProviderFetchStrategy = 4;
            
            // aapt resource value: 5
            public static int FontFamily_fontProviderFetchTimeout = 5;
            
            // aapt resource value: 1
            public static int FontFamily_fontProviderPackage = 1;
            
            // aapt resource value: 2
            public static int FontFamily_fontProviderQuery = 2;
            
            // aapt resource value: { 0x01010532,0x01010533,0x0101053f,0x0101056f,0x01010570,0x7f010016,0x7f010017,0x7f010018,0x7f010019,0x7f01001a }
            public static int[] FontFamilyFont = new int[] {
                    16844082,
                    16844083,
                    16844095,
                    16844143,
                    16844144,
                    2130771990,
                    2130771991,
                    2130771992,
                    2130771993,
                    2130771994};
            
            // aapt resource value: 0
            public static int FontFamilyFont_android_font = 0;
            
            // aapt resource value: 2
            public static int FontFamilyFont_android_fontStyle = 2;
            
            // aapt resource value: 4
            public static int FontFamilyFont_android_fontVariationSettings = 4;
            
            // aapt resource value: 1
            public static int FontFamilyFont_android_fontWeight = 1;
            
            // aapt resource value: 3
            public static int FontFamilyFont_android_ttcIndex = 3;
            
            // aapt resource value: 6
            public static int FontFamilyFont_font = 6;
            
            // aapt resource value: 5
            public static int FontFamilyFont_fontStyle = 5;
            
            // aapt resource value: 8
            public static int FontFamilyFont_fontVariationSettings = 8;
            
            // aapt resource value: 7
            public static int FontFamilyFont_fontWeight = 7;
            
            // aapt resource value: 9
            public static int FontFamilyFont_ttcIndex = 9;
            
            // aapt resource value: { 0x0101019d,0x0101019e,0x010101a1,0x010101a2,0x010101a3,0x010101a4,0x01010201,0x0101020b,0x01010510,0x01010511,0x01010512,0x01010513 }
            public static int[] GradientColor = new int[] {
                    16843165,
                    16843166,
                    16843169,
                    16843170,
                    16843171,
                    16843172,
                    16843265,
                    16843275,
                    16844048,
                    16844049,
                    16844050,
                    16844051};
            
            // aapt resource value: 7
            public static int GradientColor_android_centerColor = 7;
            
            // aapt resource value: 3
            public static int GradientColor_android_centerX = 3;
            
            // aapt resource value: 4
            public static int GradientColor_android_centerY = 4;
            
            // aapt resource value: 1
            public static int GradientColor_android_endColor = 1;
            
            // aapt resource value: 10
            public static int GradientColor_android_endX = 10;
            
            // aapt resource value: 11
            public static int GradientColor_android_endY = 11;
            
            // aapt resource value: 5
            public static int GradientColor_android_gradientRadius = 5;
            
            // aapt resource value: 0
            public static int GradientColor_android_startColor = 0;
            
            // aapt resource value: 8
            public static int GradientColor_android_startX = 8;
            
            // aapt resource value: 9
            public static int GradientColor_android_startY = 9;
            
            // aapt resource value: 6
            public static int GradientColor_android_tileMode = 6;
            
            // aapt resource value: 2
            public static int GradientColor_android_type = 2;
            
            // aapt resource value: { 0x010101a5,0x01010514 }
            public static int[] GradientColorItem = new int[] {
                    16843173,
                    16844052};
            
            // aapt resource value: 0
            public static int GradientColorItem_android_color = 0;
            
            // aapt resource value: 1
            public static int GradientColorItem_android_offset = 1;
            
            // aapt resource value: { 0x7f010000,0x7f010001,0x7f010002 }
            public static int[] LoadingImageView = new int[] {
                    2130771968,
                    2130771969,
                    2130771970};
            
            // aapt resource value: 2
            public static int LoadingImageView_circleCrop = 2;
            
            // aapt resource value: 1
            public static int LoadingImageView_imageAspectRatio = 1;
            
            // aapt resource value: 0
            public static int LoadingImageView_imageAspectRatioAdjust = 0;
            
            // aapt resource value: { 0x7f010003,0x7f010004,0x7f010005 }
            public static int[] SignInButton = new int[] {
                    2130771971,
                    2130771972,
                    2130771973};
            
            // aapt resource value: 0
            public static int SignInButton_buttonSize = 0;
            
            // aapt resource value: 1
            public static int SignInButton_colorScheme = 1;
            
            // aapt resource value: 2
            public static int SignInButton_scopeUris = 2;
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
    }
}
#pragma warning restore 1591
