#pragma warning disable 1591

namespace Talratix.Droid {
	public partial class Resource {
		
		public partial class Id {
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f090005
			public const int abc_config_activityDefaultDur = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int abc_config_activityShortDur = 2131296262;
			
			// aapt resource value: 0x7f09000a
			public const int app_bar_elevation_anim_duration = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int bottom_sheet_slide_duration = 2131296267;
			
			// aapt resource value: 0x7f090007
			public const int cancel_button_image_alpha = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int config_tooltipAnimTime = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int design_snackbar_text_max_lines = 2131296265;
			
			// aapt resource value: 0x7f09000c
			public const int design_tab_indicator_anim_duration_ms = 2131296268;
			
			// aapt resource value: 0x7f090000
			public const int google_play_services_version = 2131296256;
			
			// aapt resource value: 0x7f09000d
			public const int hide_password_duration = 2131296269;
			
			// aapt resource value: 0x7f090001
			public const int mr_controller_volume_group_list_animation_duration_ms = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int mr_controller_volume_group_list_fade_in_duration_ms = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int mr_controller_volume_group_list_fade_out_duration_ms = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int mr_update_routes_delay_ms = 2131296260;
			
			// aapt resource value: 0x7f09000e
			public const int mtrl_btn_anim_delay_ms = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int mtrl_btn_anim_duration_ms = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int mtrl_chip_anim_duration = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int show_password_duration = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int status_bar_notification_info_maxnum = 2131296275;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Interpolator {
			
			// aapt resource value: 0x7f060000
			public const int mr_fast_out_slow_in = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int mr_linear_out_slow_in = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int mtrl_fast_out_linear_in = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int mtrl_fast_out_slow_in = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int mtrl_linear = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int mtrl_linear_out_slow_in = 2131099653;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int abc_action_bar_title_item = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int abc_action_bar_up_container = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int abc_action_menu_item_layout = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int abc_action_menu_layout = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int abc_action_mode_bar = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int abc_action_mode_close_item_material = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int abc_activity_chooser_view = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int abc_activity_chooser_view_list_item = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int abc_alert_dialog_button_bar_material = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int abc_alert_dialog_material = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int abc_alert_dialog_title_material = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int abc_cascading_menu_item_layout = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int abc_dialog_title_material = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int abc_expanded_menu_layout = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int abc_list_menu_item_checkbox = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int abc_list_menu_item_icon = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int abc_list_menu_item_layout = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int abc_list_menu_item_radio = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int abc_popup_menu_header_item_layout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int abc_popup_menu_item_layout = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int abc_screen_content_include = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int abc_screen_simple = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int abc_screen_simple_overlay_action_mode = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int abc_screen_toolbar = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int abc_search_dropdown_item_icons_2line = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int abc_search_view = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int abc_select_dialog_material = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int abc_tooltip = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int about_fragment = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int account_disabled_fragment = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int account_info_fragment = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int action_item_layout = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int action_item_list_fragment = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int activity_feed_fragment = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int activity_fragment = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int activity_item = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int add_image_layout = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int add_permit_share_fragment = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int app_control_tab = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int app_detail_configure_android_notification_in_fragment = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int app_detail_configure_email_out_fragment = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int app_detail_configure_sms_out_fragment = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int app_detail_control_panel_fragment = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int app_detail_control_panel_page_fragment = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int app_detail_devices_fragment = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int app_detail_fragment = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int app_detail_mapping_card_view = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int app_detail_mapping_card_view_header = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int app_detail_mapping_fragemnt = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int app_detail_panel_fragment = 2130903089;
			
			// aapt resource value: 0x7f030032
			public const int app_detail_settings_fragment = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int app_detail_settings_notification_fragment = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int app_detail_settings_version_fragment = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int app_device_link_fragment = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int app_panel_directional_control_view = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int app_panel_four_button_view = 2130903095;
			
			// aapt resource value: 0x7f030038
			public const int app_panel_key_button_layout = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int app_panel_keypad_view = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int app_stats_card_detail_item = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int app_stats_card_view = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int base_fragment_layout = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int base_list_layout = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int binding_info_list = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int binding_list_device_item = 2130903103;
			
			// aapt resource value: 0x7f030040
			public const int bottom_sheet_menu = 2130903104;
			
			// aapt resource value: 0x7f030041
			public const int bottom_sheet_menu_item = 2130903105;
			
			// aapt resource value: 0x7f030042
			public const int bottom_sheet_titled_menu = 2130903106;
			
			// aapt resource value: 0x7f030043
			public const int bridge_debug = 2130903107;
			
			// aapt resource value: 0x7f030044
			public const int bridge_info = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int bridge_protocol_item = 2130903109;
			
			// aapt resource value: 0x7f030046
			public const int browser_actions_context_menu_page = 2130903110;
			
			// aapt resource value: 0x7f030047
			public const int browser_actions_context_menu_row = 2130903111;
			
			// aapt resource value: 0x7f030048
			public const int categories_list_layout = 2130903112;
			
			// aapt resource value: 0x7f030049
			public const int category_browser_categories_layout = 2130903113;
			
			// aapt resource value: 0x7f03004a
			public const int category_item_layout = 2130903114;
			
			// aapt resource value: 0x7f03004b
			public const int category_item_list_layout = 2130903115;
			
			// aapt resource value: 0x7f03004c
			public const int change_email_fragment = 2130903116;
			
			// aapt resource value: 0x7f03004d
			public const int change_password_fragment = 2130903117;
			
			// aapt resource value: 0x7f03004e
			public const int change_phone_fragment = 2130903118;
			
			// aapt resource value: 0x7f03004f
			public const int change_timezone_fragment = 2130903119;
			
			// aapt resource value: 0x7f030050
			public const int city_list_item = 2130903120;
			
			// aapt resource value: 0x7f030051
			public const int cloud_switch_layout = 2130903121;
			
			// aapt resource value: 0x7f030052
			public const int contributor_list_item = 2130903122;
			
			// aapt resource value: 0x7f030053
			public const int contributors_list_dialog_fragment_layout = 2130903123;
			
			// aapt resource value: 0x7f030054
			public const int control_panel_1d_joystick_horizontal_layout = 2130903124;
			
			// aapt resource value: 0x7f030055
			public const int control_panel_1d_joystick_vertical_layout = 2130903125;
			
			// aapt resource value: 0x7f030056
			public const int control_panel_enum_dropdown = 2130903126;
			
			// aapt resource value: 0x7f030057
			public const int control_panel_indicator_light = 2130903127;
			
			// aapt resource value: 0x7f030058
			public const int control_panel_progress_bar_horizontal_layout = 2130903128;
			
			// aapt resource value: 0x7f030059
			public const int control_panel_progress_bar_ring_layout = 2130903129;
			
			// aapt resource value: 0x7f03005a
			public const int control_panel_progress_bar_vertical_layout = 2130903130;
			
			// aapt resource value: 0x7f03005b
			public const int control_panel_slider_horizontal_layout = 2130903131;
			
			// aapt resource value: 0x7f03005c
			public const int control_panel_slider_vertical_layout = 2130903132;
			
			// aapt resource value: 0x7f03005d
			public const int control_panel_text_input = 2130903133;
			
			// aapt resource value: 0x7f03005e
			public const int control_panel_video_display = 2130903134;
			
			// aapt resource value: 0x7f03005f
			public const int create_account_fragment = 2130903135;
			
			// aapt resource value: 0x7f030060
			public const int dapp_start_stop_switch = 2130903136;
			
			// aapt resource value: 0x7f030061
			public const int design_bottom_navigation_item = 2130903137;
			
			// aapt resource value: 0x7f030062
			public const int design_bottom_sheet_dialog = 2130903138;
			
			// aapt resource value: 0x7f030063
			public const int design_layout_snackbar = 2130903139;
			
			// aapt resource value: 0x7f030064
			public const int design_layout_snackbar_include = 2130903140;
			
			// aapt resource value: 0x7f030065
			public const int design_layout_tab_icon = 2130903141;
			
			// aapt resource value: 0x7f030066
			public const int design_layout_tab_text = 2130903142;
			
			// aapt resource value: 0x7f030067
			public const int design_menu_item_action_area = 2130903143;
			
			// aapt resource value: 0x7f030068
			public const int design_navigation_item = 2130903144;
			
			// aapt resource value: 0x7f030069
			public const int design_navigation_item_header = 2130903145;
			
			// aapt resource value: 0x7f03006a
			public const int design_navigation_item_separator = 2130903146;
			
			// aapt resource value: 0x7f03006b
			public const int design_navigation_item_subheader = 2130903147;
			
			// aapt resource value: 0x7f03006c
			public const int design_navigation_menu = 2130903148;
			
			// aapt resource value: 0x7f03006d
			public const int design_navigation_menu_item = 2130903149;
			
			// aapt resource value: 0x7f03006e
			public const int design_text_input_password_icon = 2130903150;
			
			// aapt resource value: 0x7f03006f
			public const int device_control_tab = 2130903151;
			
			// aapt resource value: 0x7f030070
			public const int device_detail_fragment = 2130903152;
			
			// aapt resource value: 0x7f030071
			public const int device_detail_main_fragment = 2130903153;
			
			// aapt resource value: 0x7f030072
			public const int device_detail_settings_configuration_fragment = 2130903154;
			
			// aapt resource value: 0x7f030073
			public const int device_detail_settings_fragment = 2130903155;
			
			// aapt resource value: 0x7f030074
			public const int device_detail_settings_notification_fragment = 2130903156;
			
			// aapt resource value: 0x7f030075
			public const int device_detail_settings_versions_fragment = 2130903157;
			
			// aapt resource value: 0x7f030076
			public const int device_discovery_config_fragment = 2130903158;
			
			// aapt resource value: 0x7f030077
			public const int device_discovery_connection_info_fragment = 2130903159;
			
			// aapt resource value: 0x7f030078
			public const int device_discovery_debug_event_item = 2130903160;
			
			// aapt resource value: 0x7f030079
			public const int device_discovery_fragment = 2130903161;
			
			// aapt resource value: 0x7f03007a
			public const int device_discovery_instructions_fragment = 2130903162;
			
			// aapt resource value: 0x7f03007b
			public const int device_discovery_link_fragment = 2130903163;
			
			// aapt resource value: 0x7f03007c
			public const int device_discovery_link_success_fragment = 2130903164;
			
			// aapt resource value: 0x7f03007d
			public const int device_discovery_make_fragment = 2130903165;
			
			// aapt resource value: 0x7f03007e
			public const int device_discovery_make_link_fragment = 2130903166;
			
			// aapt resource value: 0x7f03007f
			public const int device_discovery_scan_fragment = 2130903167;
			
			// aapt resource value: 0x7f030080
			public const int device_discovery_scan_interrupted_fragment = 2130903168;
			
			// aapt resource value: 0x7f030081
			public const int device_discovery_scan_item = 2130903169;
			
			// aapt resource value: 0x7f030082
			public const int device_discovery_select_bridge_fragment = 2130903170;
			
			// aapt resource value: 0x7f030083
			public const int device_discovery_soft_device_fragment = 2130903171;
			
			// aapt resource value: 0x7f030084
			public const int device_discovery_softdevice_item = 2130903172;
			
			// aapt resource value: 0x7f030085
			public const int device_discovery_studio_fragment = 2130903173;
			
			// aapt resource value: 0x7f030086
			public const int device_discovery_version_fragment = 2130903174;
			
			// aapt resource value: 0x7f030087
			public const int device_discovery_version_layout = 2130903175;
			
			// aapt resource value: 0x7f030088
			public const int device_list_dialog_fragment_layout = 2130903176;
			
			// aapt resource value: 0x7f030089
			public const int device_locked_dialog_item = 2130903177;
			
			// aapt resource value: 0x7f03008a
			public const int device_locked_dialog_view = 2130903178;
			
			// aapt resource value: 0x7f03008b
			public const int device_stats_card_view = 2130903179;
			
			// aapt resource value: 0x7f03008c
			public const int device_version_history_fragment = 2130903180;
			
			// aapt resource value: 0x7f03008d
			public const int device_version_history_item_layout = 2130903181;
			
			// aapt resource value: 0x7f03008e
			public const int edit_icon_layout = 2130903182;
			
			// aapt resource value: 0x7f03008f
			public const int edit_name_layout = 2130903183;
			
			// aapt resource value: 0x7f030090
			public const int empty_state_view_action_button = 2130903184;
			
			// aapt resource value: 0x7f030091
			public const int empty_state_view_layout = 2130903185;
			
			// aapt resource value: 0x7f030092
			public const int exo_list_divider = 2130903186;
			
			// aapt resource value: 0x7f030093
			public const int exo_playback_control_view = 2130903187;
			
			// aapt resource value: 0x7f030094
			public const int exo_player_control_view = 2130903188;
			
			// aapt resource value: 0x7f030095
			public const int exo_player_view = 2130903189;
			
			// aapt resource value: 0x7f030096
			public const int exo_simple_player_view = 2130903190;
			
			// aapt resource value: 0x7f030097
			public const int exo_track_selection_dialog = 2130903191;
			
			// aapt resource value: 0x7f030098
			public const int expandable_textview_layout = 2130903192;
			
			// aapt resource value: 0x7f030099
			public const int feedback_fragment = 2130903193;
			
			// aapt resource value: 0x7f03009a
			public const int full_media_list_fragment = 2130903194;
			
			// aapt resource value: 0x7f03009b
			public const int full_review_list_fragment = 2130903195;
			
			// aapt resource value: 0x7f03009c
			public const int full_store_list_fragment_layout = 2130903196;
			
			// aapt resource value: 0x7f03009d
			public const int hockeyapp_activity_expiry_info = 2130903197;
			
			// aapt resource value: 0x7f03009e
			public const int hockeyapp_activity_feedback = 2130903198;
			
			// aapt resource value: 0x7f03009f
			public const int hockeyapp_activity_login = 2130903199;
			
			// aapt resource value: 0x7f0300a0
			public const int hockeyapp_fragment_update = 2130903200;
			
			// aapt resource value: 0x7f0300a1
			public const int hockeyapp_view_feedback_message = 2130903201;
			
			// aapt resource value: 0x7f0300a2
			public const int home_app_card_extra_item_layout = 2130903202;
			
			// aapt resource value: 0x7f0300a3
			public const int home_app_card_view = 2130903203;
			
			// aapt resource value: 0x7f0300a4
			public const int home_app_card_view_header = 2130903204;
			
			// aapt resource value: 0x7f0300a5
			public const int home_app_card_view_wrapper = 2130903205;
			
			// aapt resource value: 0x7f0300a6
			public const int home_apps_fragment = 2130903206;
			
			// aapt resource value: 0x7f0300a7
			public const int home_binding_info_header = 2130903207;
			
			// aapt resource value: 0x7f0300a8
			public const int home_binding_info_item = 2130903208;
			
			// aapt resource value: 0x7f0300a9
			public const int home_bridge_card_view_footer = 2130903209;
			
			// aapt resource value: 0x7f0300aa
			public const int home_bridge_card_view_header = 2130903210;
			
			// aapt resource value: 0x7f0300ab
			public const int home_bridge_card_view_header_footer = 2130903211;
			
			// aapt resource value: 0x7f0300ac
			public const int home_bridge_card_view_wrapper = 2130903212;
			
			// aapt resource value: 0x7f0300ad
			public const int home_circle_card_view_header = 2130903213;
			
			// aapt resource value: 0x7f0300ae
			public const int home_circle_card_view_wrapper = 2130903214;
			
			// aapt resource value: 0x7f0300af
			public const int home_circles_fragment = 2130903215;
			
			// aapt resource value: 0x7f0300b0
			public const int home_connectivity_bridge_card_view = 2130903216;
			
			// aapt resource value: 0x7f0300b1
			public const int home_connectivity_fragment = 2130903217;
			
			// aapt resource value: 0x7f0300b2
			public const int home_device_card_view = 2130903218;
			
			// aapt resource value: 0x7f0300b3
			public const int home_device_card_view_header = 2130903219;
			
			// aapt resource value: 0x7f0300b4
			public const int home_device_card_view_wrapper = 2130903220;
			
			// aapt resource value: 0x7f0300b5
			public const int home_device_icon_view = 2130903221;
			
			// aapt resource value: 0x7f0300b6
			public const int home_devices_fragment = 2130903222;
			
			// aapt resource value: 0x7f0300b7
			public const int home_fragment = 2130903223;
			
			// aapt resource value: 0x7f0300b8
			public const int home_stats_fragment = 2130903224;
			
			// aapt resource value: 0x7f0300b9
			public const int icon_spinner_item = 2130903225;
			
			// aapt resource value: 0x7f0300ba
			public const int image_dialog_fragment_layout = 2130903226;
			
			// aapt resource value: 0x7f0300bb
			public const int image_layout = 2130903227;
			
			// aapt resource value: 0x7f0300bc
			public const int invite_fragment = 2130903228;
			
			// aapt resource value: 0x7f0300bd
			public const int item_detail_settings_share_fragment = 2130903229;
			
			// aapt resource value: 0x7f0300be
			public const int loading_layout = 2130903230;
			
			// aapt resource value: 0x7f0300bf
			public const int login_activity = 2130903231;
			
			// aapt resource value: 0x7f0300c0
			public const int login_fragment = 2130903232;
			
			// aapt resource value: 0x7f0300c1
			public const int main_activity_layout = 2130903233;
			
			// aapt resource value: 0x7f0300c2
			public const int maker_wanted_request_create_fragment = 2130903234;
			
			// aapt resource value: 0x7f0300c3
			public const int maker_wanted_thanks_fragment = 2130903235;
			
			// aapt resource value: 0x7f0300c4
			public const int mr_cast_dialog = 2130903236;
			
			// aapt resource value: 0x7f0300c5
			public const int mr_cast_group_item = 2130903237;
			
			// aapt resource value: 0x7f0300c6
			public const int mr_cast_group_volume_item = 2130903238;
			
			// aapt resource value: 0x7f0300c7
			public const int mr_cast_media_metadata = 2130903239;
			
			// aapt resource value: 0x7f0300c8
			public const int mr_cast_route_item = 2130903240;
			
			// aapt resource value: 0x7f0300c9
			public const int mr_chooser_dialog = 2130903241;
			
			// aapt resource value: 0x7f0300ca
			public const int mr_chooser_list_item = 2130903242;
			
			// aapt resource value: 0x7f0300cb
			public const int mr_controller_material_dialog_b = 2130903243;
			
			// aapt resource value: 0x7f0300cc
			public const int mr_controller_volume_item = 2130903244;
			
			// aapt resource value: 0x7f0300cd
			public const int mr_dialog_header_item = 2130903245;
			
			// aapt resource value: 0x7f0300ce
			public const int mr_picker_dialog = 2130903246;
			
			// aapt resource value: 0x7f0300cf
			public const int mr_picker_route_item = 2130903247;
			
			// aapt resource value: 0x7f0300d0
			public const int mr_playback_control = 2130903248;
			
			// aapt resource value: 0x7f0300d1
			public const int mr_volume_control = 2130903249;
			
			// aapt resource value: 0x7f0300d2
			public const int mtrl_layout_snackbar = 2130903250;
			
			// aapt resource value: 0x7f0300d3
			public const int mtrl_layout_snackbar_include = 2130903251;
			
			// aapt resource value: 0x7f0300d4
			public const int my_circle_add_fragment = 2130903252;
			
			// aapt resource value: 0x7f0300d5
			public const int my_circle_card_view = 2130903253;
			
			// aapt resource value: 0x7f0300d6
			public const int my_circle_details_item = 2130903254;
			
			// aapt resource value: 0x7f0300d7
			public const int my_circle_share_fragment = 2130903255;
			
			// aapt resource value: 0x7f0300d8
			public const int my_circle_share_item = 2130903256;
			
			// aapt resource value: 0x7f0300d9
			public const int my_circle_share_items_list_fragment = 2130903257;
			
			// aapt resource value: 0x7f0300da
			public const int my_circles_item = 2130903258;
			
			// aapt resource value: 0x7f0300db
			public const int my_profile_fragment = 2130903259;
			
			// aapt resource value: 0x7f0300dc
			public const int name_edit_dialog_fragment = 2130903260;
			
			// aapt resource value: 0x7f0300dd
			public const int name_edit_layout = 2130903261;
			
			// aapt resource value: 0x7f0300de
			public const int new_account_confirmation_fragment = 2130903262;
			
			// aapt resource value: 0x7f0300df
			public const int new_account_verification_fragment = 2130903263;
			
			// aapt resource value: 0x7f0300e0
			public const int new_user_message_dialog_layout = 2130903264;
			
			// aapt resource value: 0x7f0300e1
			public const int no_beta_invite_fragment = 2130903265;
			
			// aapt resource value: 0x7f0300e2
			public const int notification_action = 2130903266;
			
			// aapt resource value: 0x7f0300e3
			public const int notification_action_tombstone = 2130903267;
			
			// aapt resource value: 0x7f0300e4
			public const int notification_media_action = 2130903268;
			
			// aapt resource value: 0x7f0300e5
			public const int notification_media_cancel_action = 2130903269;
			
			// aapt resource value: 0x7f0300e6
			public const int notification_template_big_media = 2130903270;
			
			// aapt resource value: 0x7f0300e7
			public const int notification_template_big_media_custom = 2130903271;
			
			// aapt resource value: 0x7f0300e8
			public const int notification_template_big_media_narrow = 2130903272;
			
			// aapt resource value: 0x7f0300e9
			public const int notification_template_big_media_narrow_custom = 2130903273;
			
			// aapt resource value: 0x7f0300ea
			public const int notification_template_custom_big = 2130903274;
			
			// aapt resource value: 0x7f0300eb
			public const int notification_template_icon_group = 2130903275;
			
			// aapt resource value: 0x7f0300ec
			public const int notification_template_lines_media = 2130903276;
			
			// aapt resource value: 0x7f0300ed
			public const int notification_template_media = 2130903277;
			
			// aapt resource value: 0x7f0300ee
			public const int notification_template_media_custom = 2130903278;
			
			// aapt resource value: 0x7f0300ef
			public const int notification_template_part_chronometer = 2130903279;
			
			// aapt resource value: 0x7f0300f0
			public const int notification_template_part_time = 2130903280;
			
			// aapt resource value: 0x7f0300f1
			public const int permit_share_item = 2130903281;
			
			// aapt resource value: 0x7f0300f2
			public const int photo_item_layout = 2130903282;
			
			// aapt resource value: 0x7f0300f3
			public const int photo_item_layout_large = 2130903283;
			
			// aapt resource value: 0x7f0300f4
			public const int pin_code_layout = 2130903284;
			
			// aapt resource value: 0x7f0300f5
			public const int post_comment_layout = 2130903285;
			
			// aapt resource value: 0x7f0300f6
			public const int post_image_grid_item_layout = 2130903286;
			
			// aapt resource value: 0x7f0300f7
			public const int progress_button_layout = 2130903287;
			
			// aapt resource value: 0x7f0300f8
			public const int public_profile_fragment = 2130903288;
			
			// aapt resource value: 0x7f0300f9
			public const int radio_button_dialog_layout = 2130903289;
			
			// aapt resource value: 0x7f0300fa
			public const int remove_phone_fragment = 2130903290;
			
			// aapt resource value: 0x7f0300fb
			public const int review_image_item_layout = 2130903291;
			
			// aapt resource value: 0x7f0300fc
			public const int review_item_layout = 2130903292;
			
			// aapt resource value: 0x7f0300fd
			public const int review_list_layout = 2130903293;
			
			// aapt resource value: 0x7f0300fe
			public const int select_bridge_item = 2130903294;
			
			// aapt resource value: 0x7f0300ff
			public const int select_dialog_item_material = 2130903295;
			
			// aapt resource value: 0x7f030100
			public const int select_dialog_multichoice_material = 2130903296;
			
			// aapt resource value: 0x7f030101
			public const int select_dialog_singlechoice_material = 2130903297;
			
			// aapt resource value: 0x7f030102
			public const int selection_edit_item = 2130903298;
			
			// aapt resource value: 0x7f030103
			public const int selection_items_list_fragment = 2130903299;
			
			// aapt resource value: 0x7f030104
			public const int session_invalid_activity = 2130903300;
			
			// aapt resource value: 0x7f030105
			public const int session_item = 2130903301;
			
			// aapt resource value: 0x7f030106
			public const int session_proxy_dissconnect_dialog = 2130903302;
			
			// aapt resource value: 0x7f030107
			public const int sessions_layout = 2130903303;
			
			// aapt resource value: 0x7f030108
			public const int set_host_uri_layout = 2130903304;
			
			// aapt resource value: 0x7f030109
			public const int settings_about_definition_fragment = 2130903305;
			
			// aapt resource value: 0x7f03010a
			public const int settings_controller_fragment = 2130903306;
			
			// aapt resource value: 0x7f03010b
			public const int settings_controller_instructions_fragment = 2130903307;
			
			// aapt resource value: 0x7f03010c
			public const int settings_controller_manage_device_item = 2130903308;
			
			// aapt resource value: 0x7f03010d
			public const int settings_controller_manage_fragment = 2130903309;
			
			// aapt resource value: 0x7f03010e
			public const int settings_copyright_fragment = 2130903310;
			
			// aapt resource value: 0x7f03010f
			public const int settings_fragment = 2130903311;
			
			// aapt resource value: 0x7f030110
			public const int settings_notifications = 2130903312;
			
			// aapt resource value: 0x7f030111
			public const int showroom_app_card_view_header = 2130903313;
			
			// aapt resource value: 0x7f030112
			public const int showroom_app_card_view_wrapper = 2130903314;
			
			// aapt resource value: 0x7f030113
			public const int showroom_binding_info_item = 2130903315;
			
			// aapt resource value: 0x7f030114
			public const int showroom_bookmarks_fragment = 2130903316;
			
			// aapt resource value: 0x7f030115
			public const int showroom_card_base_layout = 2130903317;
			
			// aapt resource value: 0x7f030116
			public const int showroom_card_extra_item_layout = 2130903318;
			
			// aapt resource value: 0x7f030117
			public const int showroom_card_item_stat = 2130903319;
			
			// aapt resource value: 0x7f030118
			public const int showroom_card_operation_layout = 2130903320;
			
			// aapt resource value: 0x7f030119
			public const int showroom_device_card_view_header = 2130903321;
			
			// aapt resource value: 0x7f03011a
			public const int showroom_device_card_view_wrapper = 2130903322;
			
			// aapt resource value: 0x7f03011b
			public const int showroom_feed_fragment = 2130903323;
			
			// aapt resource value: 0x7f03011c
			public const int showroom_list_config_dialog_layout = 2130903324;
			
			// aapt resource value: 0x7f03011d
			public const int showroom_maker_wanted_card_view_header = 2130903325;
			
			// aapt resource value: 0x7f03011e
			public const int showroom_maker_wanted_card_view_wrapper = 2130903326;
			
			// aapt resource value: 0x7f03011f
			public const int showroom_post_detail_fragment = 2130903327;
			
			// aapt resource value: 0x7f030120
			public const int showroom_search_results_fragment = 2130903328;
			
			// aapt resource value: 0x7f030121
			public const int showroom_submit_report_layout = 2130903329;
			
			// aapt resource value: 0x7f030122
			public const int showroom_version_history_fragment = 2130903330;
			
			// aapt resource value: 0x7f030123
			public const int soft_panel_command_content_layout = 2130903331;
			
			// aapt resource value: 0x7f030124
			public const int soft_panel_configuration_pvar_wrapper = 2130903332;
			
			// aapt resource value: 0x7f030125
			public const int soft_panel_enum = 2130903333;
			
			// aapt resource value: 0x7f030126
			public const int soft_panel_item_layout = 2130903334;
			
			// aapt resource value: 0x7f030127
			public const int soft_panel_number = 2130903335;
			
			// aapt resource value: 0x7f030128
			public const int soft_panel_object = 2130903336;
			
			// aapt resource value: 0x7f030129
			public const int soft_panel_pvar_r_content_layout = 2130903337;
			
			// aapt resource value: 0x7f03012a
			public const int soft_panel_pvar_rw_content_layout = 2130903338;
			
			// aapt resource value: 0x7f03012b
			public const int soft_panel_readonly_param_layout = 2130903339;
			
			// aapt resource value: 0x7f03012c
			public const int soft_panel_service = 2130903340;
			
			// aapt resource value: 0x7f03012d
			public const int soft_panel_string = 2130903341;
			
			// aapt resource value: 0x7f03012e
			public const int spinner_dropdown_item = 2130903342;
			
			// aapt resource value: 0x7f03012f
			public const int spinner_item_with_new_label = 2130903343;
			
			// aapt resource value: 0x7f030130
			public const int stats_card_detail_item = 2130903344;
			
			// aapt resource value: 0x7f030131
			public const int store_app_detail_fragment = 2130903345;
			
			// aapt resource value: 0x7f030132
			public const int store_device_detail_fragment = 2130903346;
			
			// aapt resource value: 0x7f030133
			public const int store_item_collection = 2130903347;
			
			// aapt resource value: 0x7f030134
			public const int store_item_list_layout = 2130903348;
			
			// aapt resource value: 0x7f030135
			public const int store_item_simple_collection = 2130903349;
			
			// aapt resource value: 0x7f030136
			public const int store_soft_panel_item_layout = 2130903350;
			
			// aapt resource value: 0x7f030137
			public const int store_soft_panel_layout = 2130903351;
			
			// aapt resource value: 0x7f030138
			public const int store_soft_panel_service_item_layout = 2130903352;
			
			// aapt resource value: 0x7f030139
			public const int store_wanted_device_detail_fragment = 2130903353;
			
			// aapt resource value: 0x7f03013a
			public const int studio_app_card_view = 2130903354;
			
			// aapt resource value: 0x7f03013b
			public const int studio_app_card_view_header = 2130903355;
			
			// aapt resource value: 0x7f03013c
			public const int studio_app_card_view_wrapper = 2130903356;
			
			// aapt resource value: 0x7f03013d
			public const int studio_app_detail_fragment = 2130903357;
			
			// aapt resource value: 0x7f03013e
			public const int studio_apps_fragment = 2130903358;
			
			// aapt resource value: 0x7f03013f
			public const int studio_card_extra_item_layout = 2130903359;
			
			// aapt resource value: 0x7f030140
			public const int studio_device_card_view = 2130903360;
			
			// aapt resource value: 0x7f030141
			public const int studio_device_card_view_header = 2130903361;
			
			// aapt resource value: 0x7f030142
			public const int studio_device_card_view_wrapper = 2130903362;
			
			// aapt resource value: 0x7f030143
			public const int studio_devices_fragment = 2130903363;
			
			// aapt resource value: 0x7f030144
			public const int studio_fragment = 2130903364;
			
			// aapt resource value: 0x7f030145
			public const int support_simple_spinner_dropdown_item = 2130903365;
			
			// aapt resource value: 0x7f030146
			public const int terms_accept_layout = 2130903366;
			
			// aapt resource value: 0x7f030147
			public const int time_duration_picker = 2130903367;
			
			// aapt resource value: 0x7f030148
			public const int time_duration_picker_dialog = 2130903368;
			
			// aapt resource value: 0x7f030149
			public const int two_d_joystick_layout = 2130903369;
			
			// aapt resource value: 0x7f03014a
			public const int update_required_activity = 2130903370;
			
			// aapt resource value: 0x7f03014b
			public const int user_profile_card_layout = 2130903371;
			
			// aapt resource value: 0x7f03014c
			public const int validated_edittext = 2130903372;
			
			// aapt resource value: 0x7f03014d
			public const int version_history_item_layout = 2130903373;
			
			// aapt resource value: 0x7f03014e
			public const int vetting_version_vote_fragment = 2130903374;
			
			// aapt resource value: 0x7f03014f
			public const int video_item_layout = 2130903375;
			
			// aapt resource value: 0x7f030150
			public const int video_item_layout_large = 2130903376;
			
			// aapt resource value: 0x7f030151
			public const int video_payer_fragment = 2130903377;
			
			// aapt resource value: 0x7f030152
			public const int webview_fragment = 2130903378;
			
			// aapt resource value: 0x7f030153
			public const int write_review_fragment = 2130903379;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f100000
			public const int action_item_list_menu = 2131755008;
			
			// aapt resource value: 0x7f100001
			public const int add_circle_menu = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int add_permit_menu = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int bottom_navigation_main = 2131755011;
			
			// aapt resource value: 0x7f100004
			public const int common_next_menu = 2131755012;
			
			// aapt resource value: 0x7f100005
			public const int common_remove_menu = 2131755013;
			
			// aapt resource value: 0x7f100006
			public const int common_save_menu = 2131755014;
			
			// aapt resource value: 0x7f100007
			public const int device_discovery_link_menu = 2131755015;
			
			// aapt resource value: 0x7f100008
			public const int feedback_menu = 2131755016;
			
			// aapt resource value: 0x7f100009
			public const int invite_menu = 2131755017;
			
			// aapt resource value: 0x7f10000a
			public const int my_circle_share_menu = 2131755018;
			
			// aapt resource value: 0x7f10000b
			public const int my_profile_menu = 2131755019;
			
			// aapt resource value: 0x7f10000c
			public const int permit_list_menu = 2131755020;
			
			// aapt resource value: 0x7f10000d
			public const int write_review_menu = 2131755021;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
	}
}
#pragma warning restore 1591
