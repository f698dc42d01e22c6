#pragma warning disable 1591

namespace Talratix.Droid
{
	public partial class Resource
	{

		public partial class Id
		{
			
			public const int ALT = 2131492997;
			
			public const int CTRL = 2131492998;
			
			public const int FUNCTION = 2131492999;
			
			public const int META = 2131493000;
			
			public const int SHIFT = 2131493001;
			
			public const int SYM = 2131493002;
			
			public const int about_ll = 2131493781;
			
			public const int absolute_layout = 2131493166;
			
			public const int accept_text = 2131493994;
			
			public const int account_ll = 2131493777;
			
			public const int action0 = 2131493658;
			
			public const int action_activities = 2131492943;
			
			public const int action_add = 2131494064;
			
			public const int action_add_app = 2131492937;
			
			public const int action_add_circle = 2131492939;
			
			public const int action_app_settings = 2131492929;
			
			public const int action_app_start_stop = 2131492930;
			
			public const int action_bar = 2131493077;
			
			public const int action_bar_activity_content = 2131492865;
			
			public const int action_bar_container = 2131493076;
			
			public const int action_bar_root = 2131493072;
			
			public const int action_bar_spinner = 2131492866;
			
			public const int action_bar_subtitle = 2131493042;
			
			public const int action_bar_title = 2131493041;
			
			public const int action_bookmarks = 2131492921;
			
			public const int action_btn = 2131493335;
			
			public const int action_categories = 2131492920;
			
			public const int action_container = 2131493655;
			
			public const int action_context_bar = 2131493078;
			
			public const int action_device_settings = 2131492931;
			
			public const int action_dismiss_all = 2131494062;
			
			public const int action_divider = 2131493662;
			
			public const int action_exit = 2131492949;
			
			public const int action_fl = 2131493374;
			
			public const int action_home = 2131494065;
			
			public const int action_image = 2131493656;
			
			public const int action_invite = 2131494072;
			
			public const int action_item_list = 2131493134;
			
			public const int action_link = 2131494070;
			
			public const int action_list_filter = 2131492947;
			
			public const int action_menu_divider = 2131492867;
			
			public const int action_menu_presenter = 2131492868;
			
			public const int action_mode_bar = 2131493074;
			
			public const int action_mode_bar_stub = 2131493073;
			
			public const int action_mode_close_button = 2131493043;
			
			public const int action_next = 2131494063;
			
			public const int action_notifications = 2131492944;
			
			public const int action_remove = 2131492940;
			
			public const int action_rename = 2131492941;
			
			public const int action_request = 2131492946;
			
			public const int action_reserve_maker_wanted = 2131492945;
			
			public const int action_save = 2131494069;
			
			public const int action_save_mapper_row = 2131492950;
			
			public const int action_scan_devices = 2131492934;
			
			public const int action_scan_for_device = 2131492936;
			
			public const int action_search = 2131492922;
			
			public const int action_section = 2131493483;
			
			public const int action_select_bridge = 2131492948;
			
			public const int action_send = 2131494071;
			
			public const int action_settings = 2131494068;
			
			public const int action_share = 2131494073;
			
			public const int action_share_link = 2131492935;
			
			public const int action_showroom = 2131494066;
			
			public const int action_status_text = 2131493375;
			
			public const int action_studio = 2131494067;
			
			public const int action_submit = 2131492942;
			
			public const int action_text = 2131493657;
			
			public const int action_toggle_request_maker_wanted = 2131492938;
			
			public const int actions = 2131493671;
			
			public const int actions_divider = 2131493716;
			
			public const int actions_list = 2131493406;
			
			public const int actions_ll = 2131493713;
			
			public const int activity_chooser_view_content = 2131493044;
			
			public const int activity_container = 2131493136;
			
			public const int activity_list = 2131493138;
			
			public const int activity_rl = 2131493142;
			
			public const int ad_notifications_alert_switch = 2131493186;
			
			public const int add = 2131492987;
			
			public const int add_btn = 2131493504;
			
			public const int add_button = 2131493255;
			
			public const int add_circle_btn = 2131493507;
			
			public const int add_image = 2131493147;
			
			public const int add_share_btn = 2131493539;
			
			public const int added = 2131493627;
			
			public const int added_txt = 2131493230;
			
			public const int adds_txt = 2131493227;
			
			public const int adjust_height = 2131492951;
			
			public const int adjust_width = 2131492952;
			
			public const int agreements_text = 2131493096;
			
			public const int alertTitle = 2131493063;
			
			public const int alert_list = 2131493139;
			
			public const int alert_switch = 2131493137;
			
			public const int alert_text = 2131493143;
			
			public const int alignBounds = 2131492962;
			
			public const int alignMargins = 2131492963;
			
			public const int all = 2131493026;
			
			public const int alt_version_available_text = 2131493926;
			
			public const int alt_version_link_text = 2131493927;
			
			public const int alt_version_ll = 2131493925;
			
			public const int always = 2131493003;
			
			public const int android_driver_app_section = 2131493933;
			
			public const int app_card = 2131493809;
			
			public const int app_description = 2131493819;
			
			public const int app_info_layout = 2131493818;
			
			public const int app_list = 2131493492;
			
			public const int app_name = 2131493154;
			
			public const int app_stats_card_view = 2131493529;
			
			public const int apps_hdr_txt = 2131493618;
			
			public const int apps_ll = 2131493617;
			
			public const int apps_published_txt = 2131493395;
			
			public const int apps_txt = 2131493896;
			
			public const int ask_maker_btn = 2131493352;
			
			public const int @async = 2131493027;
			
			public const int attach_files_button = 2131493414;
			
			public const int authCode0 = 2131493677;
			
			public const int authCode1 = 2131493678;
			
			public const int authCode2 = 2131493679;
			
			public const int authCode3 = 2131493680;
			
			public const int authCode4 = 2131493681;
			
			public const int authCode5 = 2131493682;
			
			public const int author_icon_img = 2131494025;
			
			public const int author_name = 2131493459;
			
			public const int author_view = 2131493398;
			
			public const int auto = 2131492957;
			
			public const int available_bridges_layout = 2131493378;
			
			public const int available_bridges_list = 2131493379;
			
			public const int backspace = 2131494003;
			
			public const int badge_creator_img = 2131494026;
			
			public const int badge_ea_img = 2131494028;
			
			public const int badge_innovator_img = 2131494029;
			
			public const int badge_layout = 2131493687;
			
			public const int badge_maker_img = 2131494027;
			
			public const int badge_pioneer_img = 2131494030;
			
			public const int base_card = 2131493168;
			
			public const int base_layout = 2131493376;
			
			public const int battery_settings_button = 2131493349;
			
			public const int battery_settings_text = 2131493348;
			
			public const int beginning = 2131492995;
			
			public const int bg_img = 2131493629;
			
			public const int binding_info_list = 2131493238;
			
			public const int binding_info_view = 2131493495;
			
			public const int bio_desc_txt = 2131493635;
			
			public const int bio_edit = 2131493636;
			
			public const int bio_hdr_txt = 2131493634;
			
			public const int blocking = 2131493028;
			
			public const int body_checkbox = 2131493157;
			
			public const int body_edit_text = 2131493158;
			
			public const int body_text = 2131493146;
			
			public const int bookmark_btn = 2131493904;
			
			public const int bookmark_button = 2131493833;
			
			public const int bookmarks_tab_layout = 2131493810;
			
			public const int bookmarks_view_pager = 2131493811;
			
			public const int bottom = 2131492964;
			
			public const int bottom_nav_shadow = 2131493553;
			
			public const int bottom_navigation = 2131493554;
			
			public const int bridge_description = 2131493511;
			
			public const int bridge_list = 2131493517;
			
			public const int bridge_name = 2131493730;
			
			public const int bridge_not_ready_view = 2131493344;
			
			public const int bridge_type = 2131493731;
			
			public const int browser_actions_header_text = 2131493258;
			
			public const int browser_actions_menu_item_icon = 2131493260;
			
			public const int browser_actions_menu_item_text = 2131493261;
			
			public const int browser_actions_menu_items = 2131493259;
			
			public const int browser_actions_menu_view = 2131493257;
			
			public const int button = 2131493684;
			
			public const int buttonPanel = 2131493050;
			
			public const int button_add_response = 2131493435;
			
			public const int button_attachment = 2131493430;
			
			public const int button_login = 2131493440;
			
			public const int button_refresh = 2131493436;
			
			public const int button_send = 2131493431;
			
			public const int button_update = 2131493444;
			
			public const int can_reserve_rl = 2131493973;
			
			public const int cancel_action = 2131493659;
			
			public const int cancel_btn = 2131493641;
			
			public const int cancel_button = 2131493887;
			
			public const int cancel_reserve_btn = 2131493976;
			
			public const int card_button = 2131493837;
			
			public const int card_view = 2131493491;
			
			public const int career_ll = 2131493105;
			
			public const int categories_list = 2131493262;
			
			public const int category_button = 2131493900;
			
			public const int category_icon = 2131493899;
			
			public const int category_image = 2131493265;
			
			public const int category_name = 2131493266;
			
			public const int category_tab_layout = 2131493263;
			
			public const int center = 2131492965;
			
			public const int center_horizontal = 2131492966;
			
			public const int center_vertical = 2131492967;
			
			public const int change_btn = 2131493503;
			
			public const int change_cover_image_button = 2131493989;
			
			public const int change_email_btn = 2131493110;
			
			public const int change_filter_button = 2131493950;
			
			public const int change_passwd_btn = 2131493120;
			
			public const int change_phone_btn = 2131493114;
			
			public const int change_timezone_btn = 2131493119;
			
			public const int change_video_button = 2131493991;
			
			public const int changelog_ll = 2131493195;
			
			public const int changelog_text = 2131493914;
			
			public const int changelog_title_text = 2131493913;
			
			public const int changelog_title_txt = 2131493399;
			
			public const int changelog_txt = 2131493196;
			
			public const int changes_text = 2131493982;
			
			public const int checkbox = 2131493070;
			
			public const int chronometer = 2131493667;
			
			public const int circle_rv = 2131493150;
			
			public const int circles_list = 2131493505;
			
			public const int clear = 2131494004;
			
			public const int clip_horizontal = 2131492968;
			
			public const int clip_vertical = 2131492969;
			
			public const int code_desc_txt = 2131493278;
			
			public const int code_edit = 2131493279;
			
			public const int code_hdr_txt = 2131493277;
			
			public const int code_ll = 2131493269;
			
			public const int collapseActionView = 2131493004;
			
			public const int collapse_text = 2131493410;
			
			public const int collapsed_container = 2131493862;
			
			public const int collapsed_supportingInfo = 2131493864;
			
			public const int collapsed_title = 2131493863;
			
			public const int collapsed_value = 2131493865;
			
			public const int collection_list = 2131493267;
			
			public const int command_content = 2131493855;
			
			public const int command_resultLayout = 2131493857;
			
			public const int command_resultValue = 2131493858;
			
			public const int comments_button = 2131493725;
			
			public const int comments_divider = 2131493724;
			
			public const int config_pvars = 2131493323;
			
			public const int configuration_hdr_text = 2131493326;
			
			public const int configuration_rl = 2131493325;
			
			public const int confirm_password_edit = 2131493281;
			
			public const int confirm_password_text = 2131493306;
			
			public const int conn_instrs_text = 2131493941;
			
			public const int conn_instructions_ll = 2131493342;
			
			public const int conn_instructions_text = 2131493343;
			
			public const int connected_button = 2131493246;
			
			public const int connected_label = 2131493244;
			
			public const int connected_state_icon = 2131493509;
			
			public const int connected_state_text = 2131493510;
			
			public const int connected_text = 2131493740;
			
			public const int connecting_indicator = 2131493741;
			
			public const int connection_instructions_section = 2131493940;
			
			public const int connects_via_info_img = 2131493939;
			
			public const int connects_via_section = 2131493937;
			
			public const int connects_via_text = 2131493938;
			
			public const int contact_text = 2131493102;
			
			public const int container = 2131493311;
			
			public const int container_fl = 2131493176;
			
			public const int container_ll = 2131493527;
			
			public const int content = 2131493066;
			
			public const int contentPanel = 2131493053;
			
			public const int contentSection = 2131493638;
			
			public const int content_guidelines_text = 2131493099;
			
			public const int content_view = 2131493356;
			
			public const int continue_button = 2131493308;
			
			public const int contributor_view = 2131493289;
			
			public const int contributors_btn = 2131493918;
			
			public const int contributors_divider = 2131493917;
			
			public const int contributors_layout = 2131493916;
			
			public const int contributors_list = 2131493290;
			
			public const int control_panel_disabled_layout = 2131493163;
			
			public const int control_panel_video_display_connecting_indicator = 2131493300;
			
			public const int control_panel_video_display_playerButton = 2131493299;
			
			public const int control_panel_video_display_playerView = 2131493298;
			
			public const int controller_delimiter_text = 2131493759;
			
			public const int controller_hdr_text = 2131493760;
			
			public const int controller_ll = 2131493757;
			
			public const int controller_name_text = 2131493761;
			
			public const int controller_type_text = 2131493758;
			
			public const int coordinator = 2131493312;
			
			public const int copyright_text = 2131493100;
			
			public const int cover_image = 2131493456;
			
			public const int cover_image_btn_invalid = 2131493560;
			
			public const int cover_image_container = 2131493455;
			
			public const int cover_image_desc_text = 2131493559;
			
			public const int cover_image_title_text = 2131493558;
			
			public const int cover_image_view = 2131493988;
			
			public const int cover_img = 2131493561;
			
			public const int create_a_softdevice_button = 2131493848;
			
			public const int create_an_app_button = 2131493847;
			
			public const int created_timestamp_text = 2131493707;
			
			public const int creator_badge = 2131493689;
			
			public const int current_share_title = 2131493540;
			
			public const int current_version_text = 2131493187;
			
			public const int current_version_txt = 2131493330;
			
			public const int custom = 2131493060;
			
			public const int customPanel = 2131493059;
			
			public const int dark = 2131492958;
			
			public const int dd_notifications_access_switch = 2131493328;
			
			public const int dd_notifications_alert_switch = 2131493327;
			
			public const int debug_clear_button = 2131493359;
			
			public const int debug_events = 2131493364;
			
			public const int debug_rl = 2131493358;
			
			public const int debug_share_button = 2131493360;
			
			public const int debug_switch = 2131493361;
			
			public const int decor_content_parent = 2131493075;
			
			public const int def_name_text = 2131493497;
			
			public const int default_activity_button = 2131493047;
			
			public const int delete = 2131493535;
			
			public const int delete_action_img = 2131493715;
			
			public const int delete_btn = 2131493185;
			
			public const int delete_video_button = 2131493992;
			
			public const int dependency_file_names = 2131493936;
			
			public const int dependency_section = 2131493935;
			
			public const int desc_device_ownership = 2131493793;
			
			public const int desc_edit = 2131493557;
			
			public const int desc_ll = 2131493907;
			
			public const int desc_text = 2131493340;
			
			public const int desc_title_text = 2131493908;
			
			public const int description = 2131493249;
			
			public const int description_text = 2131493890;
			
			public const int design_bottom_sheet = 2131493314;
			
			public const int design_menu_item_action_area = 2131493319;
			
			public const int design_menu_item_action_area_stub = 2131493318;
			
			public const int design_menu_item_text = 2131493317;
			
			public const int design_navigation_view = 2131493316;
			
			public const int developing_text = 2131493978;
			
			public const int device_bindings = 2131493167;
			
			public const int device_bindings_ll = 2131493905;
			
			public const int device_bindings_title_text = 2131493906;
			
			public const int device_card = 2131493838;
			
			public const int device_description = 2131493816;
			
			public const int device_image = 2131493239;
			
			public const int device_info_layout = 2131493815;
			
			public const int device_linked_hdr_divider = 2131493773;
			
			public const int device_linked_hdr_text = 2131493772;
			
			public const int device_list = 2131493363;
			
			public const int device_logo = 2131493817;
			
			public const int device_name = 2131493240;
			
			public const int device_name_hdr_divider = 2131493771;
			
			public const int device_name_hdr_text = 2131493770;
			
			public const int device_options_explanation_layout = 2131494054;
			
			public const int device_remove_hdr_text = 2131493774;
			
			public const int device_review_btn = 2131494052;
			
			public const int device_review_type_button = 2131494055;
			
			public const int device_review_type_rg = 2131494051;
			
			public const int device_review_type_text = 2131494050;
			
			public const int device_rl = 2131493750;
			
			public const int device_stats_card_view = 2131493530;
			
			public const int devicedef_review_btn = 2131494053;
			
			public const int devicedetails_viewpager = 2131493322;
			
			public const int devices_hdr_rl = 2131493769;
			
			public const int devices_hdr_text = 2131493767;
			
			public const int devices_hdr_txt = 2131493620;
			
			public const int devices_list = 2131493523;
			
			public const int devices_ll = 2131493619;
			
			public const int devicescript_btn = 2131493903;
			
			public const int disableHome = 2131492981;
			
			public const int disconn_instrs_text = 2131493943;
			
			public const int disconnected_button = 2131493247;
			
			public const int disconnected_label = 2131493245;
			
			public const int disconnection_instructions_section = 2131493942;
			
			public const int dismiss_btn = 2131493130;
			
			public const int displayRow = 2131493995;
			
			public const int divider = 2131493482;
			
			public const int domains = 2131493945;
			
			public const int domains_section = 2131493944;
			
			public const int done_button = 2131493642;
			
			public const int driver_app_button = 2131493934;
			
			public const int dropdown_text = 2131493893;
			
			public const int duration = 2131493996;
			
			public const int early_access_badge = 2131493688;
			
			public const int edit_action_img = 2131493714;
			
			public const int edit_button = 2131493174;
			
			public const int edit_email_button = 2131493303;
			
			public const int edit_icon_img = 2131493630;
			
			public const int edit_query = 2131493079;
			
			public const int edit_text = 2131493296;
			
			public const int edited_timestamp_text = 2131493709;
			
			public const int element_list_view = 2131493891;
			
			public const int email_button = 2131493775;
			
			public const int email_desc_txt = 2131493108;
			
			public const int email_edit = 2131493149;
			
			public const int email_hdr_txt = 2131493107;
			
			public const int email_header = 2131493301;
			
			public const int email_input = 2131493613;
			
			public const int email_ll = 2131493104;
			
			public const int email_section = 2131493544;
			
			public const int email_text = 2131493302;
			
			public const int email_txt = 2131493109;
			
			public const int email_verification_details = 2131493643;
			
			public const int email_verification_pin = 2131493644;
			
			public const int empty_list = 2131493236;
			
			public const int empty_state = 2131493321;
			
			public const int empty_state_action_btn = 2131493402;
			
			public const int empty_state_drawable_img = 2131493403;
			
			public const int empty_state_summary_text = 2131493405;
			
			public const int empty_state_title_text = 2131493404;
			
			public const int enable_switch = 2131493173;
			
			public const int end = 2131492970;
			
			public const int end_padder = 2131493673;
			
			public const int enterAlways = 2131493008;
			
			public const int enterAlwaysCollapsed = 2131493009;
			
			public const int enumView = 2131493884;
			
			public const int erase_data_btn = 2131493124;
			
			public const int error = 2131493550;
			
			public const int errorSection = 2131493235;
			
			public const int error_state_layout = 2131493515;
			
			public const int error_text = 2131493861;
			
			public const int event_text = 2131493336;
			
			public const int exitUntilCollapsed = 2131493010;
			
			public const int exit_button = 2131494047;
			
			public const int exo_artwork = 2131492900;
			
			public const int exo_buffering = 2131492901;
			
			public const int exo_content_frame = 2131492902;
			
			public const int exo_controller = 2131492903;
			
			public const int exo_controller_placeholder = 2131492904;
			
			public const int exo_duration = 2131492905;
			
			public const int exo_error_message = 2131492906;
			
			public const int exo_ffwd = 2131492907;
			
			public const int exo_next = 2131492908;
			
			public const int exo_overlay = 2131492909;
			
			public const int exo_pause = 2131492910;
			
			public const int exo_play = 2131492911;
			
			public const int exo_position = 2131492912;
			
			public const int exo_prev = 2131492913;
			
			public const int exo_progress = 2131492914;
			
			public const int exo_repeat_toggle = 2131492915;
			
			public const int exo_rew = 2131492916;
			
			public const int exo_shuffle = 2131492917;
			
			public const int exo_shutter = 2131492918;
			
			public const int exo_subtitles = 2131492919;
			
			public const int exo_track_selection_view = 2131493407;
			
			public const int expand_activities_button = 2131493045;
			
			public const int expand_button = 2131493490;
			
			public const int expand_button_layout = 2131493488;
			
			public const int expand_text = 2131493409;
			
			public const int expandable_text = 2131493408;
			
			public const int expanded_collapseButton = 2131493869;
			
			public const int expanded_commandContentViewStub = 2131493872;
			
			public const int expanded_container = 2131493866;
			
			public const int expanded_content_container = 2131493871;
			
			public const int expanded_description = 2131493870;
			
			public const int expanded_menu = 2131493069;
			
			public const int expanded_rVariableContentViewStub = 2131493873;
			
			public const int expanded_rwVariableContentViewStub = 2131493874;
			
			public const int expanded_title = 2131493868;
			
			public const int extra_items_count = 2131493489;
			
			public const int extra_items_list = 2131493481;
			
			public const int fav_btn = 2131493981;
			
			public const int featured_background_image = 2131493960;
			
			public const int featured_list = 2131493963;
			
			public const int featured_list_container = 2131493958;
			
			public const int featured_list_subtitle = 2131493962;
			
			public const int featured_list_title = 2131493961;
			
			public const int feedback_ll = 2131493782;
			
			public const int feedback_message = 2131494042;
			
			public const int feedback_section = 2131494039;
			
			public const int feedback_subtitle = 2131494040;
			
			public const int feedback_title = 2131494041;
			
			public const int fill = 2131492971;
			
			public const int fill_horizontal = 2131492972;
			
			public const int fill_vertical = 2131492973;
			
			public const int filled = 2131493024;
			
			public const int filter_icon = 2131493948;
			
			public const int filter_selector = 2131493842;
			
			public const int filter_text = 2131493841;
			
			public const int filtered_section = 2131493947;
			
			public const int filtered_text = 2131493949;
			
			public const int fit = 2131493032;
			
			public const int @fixed = 2131493022;
			
			public const int fixed_height = 2131493033;
			
			public const int fixed_width = 2131493034;
			
			public const int flag_button = 2131493722;
			
			public const int floating_action_button = 2131493508;
			
			public const int footer_txt = 2131493386;
			
			public const int forever = 2131493029;
			
			public const int fragmentContentContainer = 2131493233;
			
			public const int fragment_container = 2131493199;
			
			public const int frame = 2131493552;
			
			public const int ghost_view = 2131492874;
			
			public const int gradient_background = 2131493959;
			
			public const int green_btn = 2131493208;
			
			public const int groupName = 2131493401;
			
			public const int group_divider = 2131493065;
			
			public const int hdr_text = 2131493639;
			
			public const int hdr_txt = 2131493346;
			
			public const int header_control_button = 2131493162;
			
			public const int header_text = 2131493141;
			
			public const int health_ring_bg_view = 2131493519;
			
			public const int health_ring_view = 2131493520;
			
			public const int hhmm = 2131493038;
			
			public const int hhmmss = 2131493039;
			
			public const int history_btn = 2131493198;
			
			public const int home = 2131492869;
			
			public const int homeAsUp = 2131492982;
			
			public const int home_card_more_menu = 2131492933;
			
			public const int home_options_menu = 2131492932;
			
			public const int horizontal = 2131492960;
			
			public const int hostname_text = 2131493745;
			
			public const int hours = 2131493997;
			
			public const int hoursLabel = 2131493998;
			
			public const int hub_name = 2131493251;
			
			public const int hub_type = 2131493250;
			
			public const int ic_alert_count = 2131494057;
			
			public const int ic_notification_count = 2131494061;
			
			public const int ic_update_badge = 2131494060;
			
			public const int icon = 2131493049;
			
			public const int icon_grid = 2131493400;
			
			public const int icon_group = 2131493672;
			
			public const int icon_image = 2131493522;
			
			public const int icon_img = 2131493126;
			
			public const int icon_only = 2131492954;
			
			public const int icon_view = 2131493518;
			
			public const int ifRoom = 2131493005;
			
			public const int image = 2131493046;
			
			public const int image_1_text = 2131493822;
			
			public const int image_2_text = 2131493825;
			
			public const int image_3_text = 2131493828;
			
			public const int image_4_text = 2131493831;
			
			public const int image_layout = 2131493498;
			
			public const int image_webview = 2131493534;
			
			public const int images_recycler_view = 2131493712;
			
			public const int in_vetting_button = 2131493919;
			
			public const int indicator_light = 2131493293;
			
			public const int info = 2131493668;
			
			public const int info_button = 2131493513;
			
			public const int info_icon = 2131493744;
			
			public const int info_section = 2131493454;
			
			public const int info_view = 2131493333;
			
			public const int innerCircle = 2131494021;
			
			public const int innovator_badge = 2131493691;
			
			public const int inputLayout = 2131494031;
			
			public const int inputText = 2131494032;
			
			public const int input_email = 2131493426;
			
			public const int input_message = 2131493428;
			
			public const int input_name = 2131493425;
			
			public const int input_password = 2131493439;
			
			public const int input_subject = 2131493427;
			
			public const int instance_name_text = 2131493496;
			
			public const int instruction1 = 2131493747;
			
			public const int instruction2 = 2131493748;
			
			public const int instruction3 = 2131493749;
			
			public const int invite_desc_text = 2131493537;
			
			public const int invite_img = 2131493536;
			
			public const int invite_ll = 2131493778;
			
			public const int is_reserved_rl = 2131493977;
			
			public const int italic = 2131493030;
			
			public const int item_1 = 2131493821;
			
			public const int item_1_layout = 2131493820;
			
			public const int item_2 = 2131493824;
			
			public const int item_2_layout = 2131493823;
			
			public const int item_3 = 2131493827;
			
			public const int item_3_layout = 2131493826;
			
			public const int item_4 = 2131493830;
			
			public const int item_4_layout = 2131493829;
			
			public const int item_img = 2131493225;
			
			public const int item_list = 2131493393;
			
			public const int item_stats_list = 2131493814;
			
			public const int item_text = 2131493894;
			
			public const int item_title_layout = 2131493699;
			
			public const int item_title_text = 2131493700;
			
			public const int item_touch_helper_previous_elevation = 2131492864;
			
			public const int item_txt = 2131493392;
			
			public const int items_list = 2131493628;
			
			public const int key_0_btn = 2131493223;
			
			public const int key_1_btn = 2131493213;
			
			public const int key_2_btn = 2131493214;
			
			public const int key_3_btn = 2131493215;
			
			public const int key_4_btn = 2131493216;
			
			public const int key_5_btn = 2131493217;
			
			public const int key_6_btn = 2131493218;
			
			public const int key_7_btn = 2131493219;
			
			public const int key_8_btn = 2131493220;
			
			public const int key_9_btn = 2131493221;
			
			public const int key_a_btn = 2131493200;
			
			public const int key_b_btn = 2131493201;
			
			public const int key_c_btn = 2131493202;
			
			public const int key_d_btn = 2131493203;
			
			public const int key_down_btn = 2131493207;
			
			public const int key_left_btn = 2131493204;
			
			public const int key_pound_btn = 2131493224;
			
			public const int key_right_btn = 2131493205;
			
			public const int key_star_btn = 2131493222;
			
			public const int key_up_btn = 2131493206;
			
			public const int keypad_view = 2131493212;
			
			public const int label = 2131493294;
			
			public const int label_author = 2131493446;
			
			public const int label_date = 2131493447;
			
			public const int label_last_updated = 2131493433;
			
			public const int label_message = 2131493422;
			
			public const int label_text = 2131493448;
			
			public const int label_title = 2131493442;
			
			public const int label_version = 2131493443;
			
			public const int labeled = 2131493014;
			
			public const int largeLabel = 2131493310;
			
			public const int latest_date_txt = 2131493193;
			
			public const int latest_number_text = 2131493191;
			
			public const int left = 2131492974;
			
			public const int light = 2131492959;
			
			public const int line1 = 2131492892;
			
			public const int line3 = 2131492893;
			
			public const int link_1_image = 2131493984;
			
			public const int link_1_layout = 2131493465;
			
			public const int link_1_text = 2131493468;
			
			public const int link_2_image = 2131493985;
			
			public const int link_2_layout = 2131493469;
			
			public const int link_2_text = 2131493472;
			
			public const int link_3_image = 2131493986;
			
			public const int link_3_layout = 2131493473;
			
			public const int link_3_text = 2131493476;
			
			public const int link_4_image = 2131493987;
			
			public const int link_4_layout = 2131493477;
			
			public const int link_4_text = 2131493480;
			
			public const int link_button = 2131493486;
			
			public const int link_layout = 2131493450;
			
			public const int link_text = 2131493453;
			
			public const int linked_1_view = 2131493467;
			
			public const int linked_2_view = 2131493471;
			
			public const int linked_3_view = 2131493475;
			
			public const int linked_4_view = 2131493479;
			
			public const int linked_divider = 2131493753;
			
			public const int linked_img = 2131493754;
			
			public const int linked_ll = 2131493752;
			
			public const int linked_text = 2131493755;
			
			public const int linked_txt = 2131493394;
			
			public const int linked_view = 2131493452;
			
			public const int list = 2131493237;
			
			public const int listMode = 2131492978;
			
			public const int list_attachments = 2131493449;
			
			public const int list_content_layout = 2131493946;
			
			public const int list_feedback_messages = 2131493437;
			
			public const int list_item = 2131493048;
			
			public const int list_title = 2131493243;
			
			public const int loadingSection = 2131493234;
			
			public const int loading_bar = 2131494048;
			
			public const int loginButton = 2131493549;
			
			public const int loginEmail = 2131493545;
			
			public const int loginPassword = 2131493547;
			
			public const int logout_btn = 2131493783;
			
			public const int main_coordinator_layout = 2131493542;
			
			public const int make_btn = 2131493350;
			
			public const int maker_badge = 2131493690;
			
			public const int maker_mode_hide_text = 2131493367;
			
			public const int maker_mode_ll = 2131493365;
			
			public const int maker_mode_show_text = 2131493366;
			
			public const int maker_view = 2131493980;
			
			public const int maker_wanted_card = 2131493844;
			
			public const int maker_wanted_txt = 2131493396;
			
			public const int malicious_checkbox = 2131493851;
			
			public const int manage_button = 2131493256;
			
			public const int manufacturer_edit = 2131493556;
			
			public const int manufacturer_text = 2131493929;
			
			public const int mapping_title_text = 2131493170;
			
			public const int mapping_type_text = 2131493169;
			
			public const int masked = 2131494059;
			
			public const int max = 2131493878;
			
			public const int media_actions = 2131493661;
			
			public const int media_list = 2131493910;
			
			public const int media_ll = 2131493415;
			
			public const int media_title_text = 2131493909;
			
			public const int menu_action_delete = 2131492928;
			
			public const int menu_action_share = 2131492927;
			
			public const int menu_item_name = 2131493242;
			
			public const int menu_list_view = 2131493241;
			
			public const int menu_sort_recent = 2131492924;
			
			public const int menu_sort_useful = 2131492925;
			
			public const int message = 2131493092;
			
			public const int message_description_text = 2131493172;
			
			public const int message_edit = 2131493412;
			
			public const int message_text = 2131493640;
			
			public const int message_txt = 2131493129;
			
			public const int message_type_text = 2131493171;
			
			public const int mfr_edit = 2131493354;
			
			public const int middle = 2131492996;
			
			public const int min = 2131493877;
			
			public const int mini = 2131493019;
			
			public const int mini_image_layout = 2131493464;
			
			public const int minutes = 2131493999;
			
			public const int minutesLabel = 2131494000;
			
			public const int mmss = 2131493040;
			
			public const int model_edit = 2131493355;
			
			public const int model_number_section = 2131493931;
			
			public const int model_number_text = 2131493932;
			
			public const int model_text = 2131493930;
			
			public const int more_btn = 2131493616;
			
			public const int more_button = 2131493487;
			
			public const int mr_art = 2131493594;
			
			public const int mr_cast_checkbox = 2131493579;
			
			public const int mr_cast_close_button = 2131493572;
			
			public const int mr_cast_group_icon = 2131493567;
			
			public const int mr_cast_group_name = 2131493568;
			
			public const int mr_cast_list = 2131493566;
			
			public const int mr_cast_meta = 2131493571;
			
			public const int mr_cast_meta_art = 2131493573;
			
			public const int mr_cast_meta_subtitle = 2131493575;
			
			public const int mr_cast_meta_title = 2131493574;
			
			public const int mr_cast_route_icon = 2131493577;
			
			public const int mr_cast_route_name = 2131493578;
			
			public const int mr_cast_stop_button = 2131493576;
			
			public const int mr_cast_volume_layout = 2131493580;
			
			public const int mr_cast_volume_slider = 2131493581;
			
			public const int mr_chooser_list = 2131493583;
			
			public const int mr_chooser_route_desc = 2131493586;
			
			public const int mr_chooser_route_icon = 2131493584;
			
			public const int mr_chooser_route_name = 2131493585;
			
			public const int mr_chooser_title = 2131493582;
			
			public const int mr_close = 2131493591;
			
			public const int mr_control_divider = 2131493597;
			
			public const int mr_control_playback_ctrl = 2131493608;
			
			public const int mr_control_subtitle = 2131493611;
			
			public const int mr_control_title = 2131493610;
			
			public const int mr_control_title_container = 2131493609;
			
			public const int mr_custom_control = 2131493592;
			
			public const int mr_default_control = 2131493593;
			
			public const int mr_dialog_area = 2131493588;
			
			public const int mr_dialog_header_name = 2131493603;
			
			public const int mr_expandable_area = 2131493587;
			
			public const int mr_group_expand_collapse = 2131493612;
			
			public const int mr_group_volume_route_name = 2131493569;
			
			public const int mr_group_volume_slider = 2131493570;
			
			public const int mr_media_main_control = 2131493595;
			
			public const int mr_name = 2131493590;
			
			public const int mr_picker_close_button = 2131493604;
			
			public const int mr_picker_list = 2131493605;
			
			public const int mr_picker_route_icon = 2131493606;
			
			public const int mr_picker_route_name = 2131493607;
			
			public const int mr_playback_control = 2131493596;
			
			public const int mr_title_bar = 2131493589;
			
			public const int mr_volume_control = 2131493598;
			
			public const int mr_volume_group_list = 2131493599;
			
			public const int mr_volume_item_icon = 2131493601;
			
			public const int mr_volume_slider = 2131493602;
			
			public const int mtrl_child_content_container = 2131492884;
			
			public const int mtrl_internal_children_alpha_tag = 2131492885;
			
			public const int multiply = 2131492988;
			
			public const int my_circle_details_menu = 2131492926;
			
			public const int my_reviews_view = 2131493421;
			
			public const int mystats_container_ll = 2131493528;
			
			public const int name = 2131493248;
			
			public const int name_desc_txt = 2131493633;
			
			public const int name_divider = 2131493751;
			
			public const int name_edit = 2131493345;
			
			public const int name_error = 2131493353;
			
			public const int name_hdr_txt = 2131493632;
			
			public const int name_rl = 2131493339;
			
			public const int name_text = 2131493304;
			
			public const int name_title_txt = 2131493631;
			
			public const int name_txt = 2131493226;
			
			public const int navigation_header_container = 2131493315;
			
			public const int never = 2131493006;
			
			public const int new_label = 2131493895;
			
			public const int new_ll = 2131493555;
			
			public const int new_maker_wanted_button = 2131493843;
			
			public const int new_user_message_dialog_suggestion = 2131493654;
			
			public const int new_user_message_dialog_text = 2131493652;
			
			public const int new_user_message_dialog_title = 2131493651;
			
			public const int new_user_message_qa_icon = 2131493650;
			
			public const int new_user_message_suggest_icon = 2131493653;
			
			public const int no_action_items_view = 2131493135;
			
			public const int no_activity_view = 2131493140;
			
			public const int no_apps_ll = 2131493493;
			
			public const int no_circle_ll = 2131493506;
			
			public const int no_count_text = 2131493924;
			
			public const int no_devices_ll = 2131493524;
			
			public const int no_reviews_text = 2131493727;
			
			public const int no_reviews_txt = 2131493533;
			
			public const int no_selection_text = 2131493502;
			
			public const int no_share_ll = 2131493621;
			
			public const int no_share_txt = 2131493622;
			
			public const int no_stats_txt = 2131493531;
			
			public const int none = 2131492953;
			
			public const int normal = 2131492979;
			
			public const int normalizedMessage = 2131494033;
			
			public const int note_message = 2131493563;
			
			public const int note_title = 2131493562;
			
			public const int notification_background = 2131493670;
			
			public const int notification_main_column = 2131493664;
			
			public const int notification_main_column_container = 2131493663;
			
			public const int notifications_dapp_alert_switch = 2131493787;
			
			public const int notifications_dapp_shared_switch = 2131493785;
			
			public const int notifications_device_access_switch = 2131493791;
			
			public const int notifications_device_alert_switch = 2131493789;
			
			public const int notifications_device_ownership_switch = 2131493794;
			
			public const int notifications_hdr_text = 2131493181;
			
			public const int notifications_ll = 2131493779;
			
			public const int notifications_qna_new_answers_switch = 2131493802;
			
			public const int notifications_rl = 2131493180;
			
			public const int notifications_showroom_maker_wanted_switch = 2131493798;
			
			public const int notifications_showroom_publishing_switch = 2131493796;
			
			public const int notifications_showroom_reviews_switch = 2131493800;
			
			public const int notifications_whatsnew_dapps_switch = 2131493806;
			
			public const int notifications_whatsnew_devices_switch = 2131493804;
			
			public const int notifications_whatsnew_maker_wanted_switch = 2131493808;
			
			public const int numPad = 2131494006;
			
			public const int numPad0 = 2131494017;
			
			public const int numPad00 = 2131494018;
			
			public const int numPad1 = 2131494007;
			
			public const int numPad2 = 2131494008;
			
			public const int numPad3 = 2131494009;
			
			public const int numPad4 = 2131494010;
			
			public const int numPad5 = 2131494011;
			
			public const int numPad6 = 2131494012;
			
			public const int numPad7 = 2131494013;
			
			public const int numPad8 = 2131494014;
			
			public const int numPad9 = 2131494015;
			
			public const int numPadMeasure = 2131494016;
			
			public const int num_apps_text = 2131493902;
			
			public const int num_devices_text = 2131493920;
			
			public const int num_favs_text = 2131493972;
			
			public const int num_requests_image = 2131493813;
			
			public const int numberView = 2131493883;
			
			public const int number_text_input = 2131493875;
			
			public const int number_unit = 2131493876;
			
			public const int objectView = 2131493886;
			
			public const int object_recycler_view = 2131493879;
			
			public const int object_values = 2131493881;
			
			public const int offensive_checkbox = 2131493852;
			
			public const int one = 2131493031;
			
			public const int open_connectivity_button = 2131493382;
			
			public const int operations_list = 2131493832;
			
			public const int or_text = 2131493351;
			
			public const int orange_btn = 2131493211;
			
			public const int outerCircle = 2131494020;
			
			public const int outline = 2131493025;
			
			public const int owner_hdr_text = 2131493178;
			
			public const int owner_rl = 2131493177;
			
			public const int owner_text = 2131493179;
			
			public const int page_subtitle = 2131493538;
			
			public const int pager = 2131493264;
			
			public const int pairing_btn = 2131493766;
			
			public const int pairing_desc_text = 2131493764;
			
			public const int pairing_hdr_text = 2131493763;
			
			public const int pairing_pbar = 2131493768;
			
			public const int pairing_rl = 2131493762;
			
			public const int pairing_switch = 2131493765;
			
			public const int parallax = 2131493017;
			
			public const int parentPanel = 2131493052;
			
			public const int parent_matrix = 2131492875;
			
			public const int parent_view = 2131494045;
			
			public const int password_edit = 2131493280;
			
			public const int password_section = 2131493546;
			
			public const int password_text = 2131493305;
			
			public const int pending = 2131493626;
			
			public const int permit_rv = 2131493541;
			
			public const int phone_desc_txt = 2131493112;
			
			public const int phone_edit = 2131493283;
			
			public const int phone_hdr_txt = 2131493111;
			
			public const int phone_ll = 2131493282;
			
			public const int phone_number_layout = 2131493645;
			
			public const int phone_number_text = 2131493307;
			
			public const int phone_number_verification_details = 2131493646;
			
			public const int phone_number_verification_pin = 2131493647;
			
			public const int phone_txt = 2131493113;
			
			public const int photo_img = 2131493676;
			
			public const int photo_list = 2131493419;
			
			public const int photos_ll = 2131493711;
			
			public const int photos_title_text = 2131493418;
			
			public const int pin = 2131493018;
			
			public const int pin_hidden_edittext = 2131493683;
			
			public const int pioneer_badge = 2131493692;
			
			public const int play_button = 2131493898;
			
			public const int play_img = 2131494044;
			
			public const int play_video_button = 2131493457;
			
			public const int post_maker_wanted_button = 2131493849;
			
			public const int primary_btn = 2131493131;
			
			public const int privacy_policy_text = 2131493098;
			
			public const int private_rl = 2131493387;
			
			public const int profile_content = 2131493685;
			
			public const int profile_ll = 2131493776;
			
			public const int profile_picture = 2131493686;
			
			public const int progress_bar = 2131493295;
			
			public const int progress_circular = 2131492870;
			
			public const int progress_horizontal = 2131492871;
			
			public const int progress_ll = 2131493362;
			
			public const int progress_ring_view = 2131493521;
			
			public const int promotional_messages_switch = 2131493121;
			
			public const int property_description = 2131493860;
			
			public const int property_title = 2131493859;
			
			public const int protocol_error = 2131493254;
			
			public const int protocol_info = 2131493381;
			
			public const int protocol_info_layout = 2131493380;
			
			public const int protocol_ll = 2131493338;
			
			public const int protocol_status = 2131493253;
			
			public const int protocol_txt = 2131493334;
			
			public const int protocols_list = 2131493514;
			
			public const int ps_text = 2131493106;
			
			public const int pub_profile_btn = 2131493637;
			
			public const int public_rl = 2131493388;
			
			public const int published_apps_view = 2131493695;
			
			public const int published_devices_view = 2131493696;
			
			public const int published_text = 2131493983;
			
			public const int published_txt = 2131493229;
			
			public const int purple_btn = 2131493210;
			
			public const int pvar_value = 2131493880;
			
			public const int radio = 2131493071;
			
			public const int radio_approve = 2131494037;
			
			public const int radio_deny = 2131494038;
			
			public const int reason_text = 2131493372;
			
			public const int recipient_picker = 2131493159;
			
			public const int recommended_apps_view = 2131493911;
			
			public const int recycler_view = 2131493175;
			
			public const int red_btn = 2131493209;
			
			public const int regular_list_container = 2131493953;
			
			public const int release_date_txt = 2131493189;
			
			public const int remove_filter_button = 2131493951;
			
			public const int remove_img = 2131493756;
			
			public const int remove_phone_btn = 2131493115;
			
			public const int rename_btn = 2131493184;
			
			public const int report_description = 2131493850;
			
			public const int report_edit_text = 2131493854;
			
			public const int request_button = 2131493834;
			
			public const int request_data_btn = 2131493123;
			
			public const int resend = 2131493624;
			
			public const int resend_btn = 2131493674;
			
			public const int resend_code_btn = 2131493276;
			
			public const int resend_codes_button = 2131493649;
			
			public const int resend_codes_header = 2131493648;
			
			public const int reserve_btn = 2131493974;
			
			public const int reserve_info_img = 2131493975;
			
			public const int reserved_info_img = 2131493979;
			
			public const int reset_btn = 2131493153;
			
			public const int reset_password_button = 2131493548;
			
			public const int restart_dalvadex_button = 2131493516;
			
			public const int result_count_layout = 2131493955;
			
			public const int result_count_text = 2131493956;
			
			public const int retry_button = 2131493742;
			
			public const int review_divider = 2131493710;
			
			public const int review_list = 2131493726;
			
			public const int review_type_text = 2131493702;
			
			public const int reviews_ll = 2131493532;
			
			public const int reviews_view = 2131493420;
			
			public const int revoke_btn = 2131493675;
			
			public const int right = 2131492975;
			
			public const int right_icon = 2131493669;
			
			public const int right_side = 2131493665;
			
			public const int root_fl = 2131493268;
			
			public const int root_layout = 2131493165;
			
			public const int root_view = 2131493093;
			
			public const int save_button = 2131493888;
			
			public const int save_image_matrix = 2131492876;
			
			public const int save_non_transition_alpha = 2131492877;
			
			public const int save_scale_type = 2131492878;
			
			public const int scan_devices_ll = 2131493357;
			
			public const int screen = 2131492989;
			
			public const int scroll = 2131493011;
			
			public const int scrollIndicatorDown = 2131493058;
			
			public const int scrollIndicatorUp = 2131493054;
			
			public const int scrollView = 2131493055;
			
			public const int scroll_view = 2131493526;
			
			public const int scrollable = 2131493023;
			
			public const int search_apps_btn = 2131493494;
			
			public const int search_badge = 2131493081;
			
			public const int search_bar = 2131493080;
			
			public const int search_button = 2131493082;
			
			public const int search_close_btn = 2131493087;
			
			public const int search_edit_frame = 2131493083;
			
			public const int search_go_btn = 2131493089;
			
			public const int search_ll = 2131493368;
			
			public const int search_mag_icon = 2131493084;
			
			public const int search_options_menu = 2131492923;
			
			public const int search_plate = 2131493085;
			
			public const int search_results_header = 2131493845;
			
			public const int search_results_list = 2131493846;
			
			public const int search_softdevices_btn = 2131493525;
			
			public const int search_src_text = 2131493086;
			
			public const int search_text = 2131493369;
			
			public const int search_voice_btn = 2131493090;
			
			public const int secondary_btn = 2131493132;
			
			public const int seconds = 2131494001;
			
			public const int secondsLabel = 2131494002;
			
			public const int security_code_desc_txt = 2131493271;
			
			public const int security_code_edit = 2131493272;
			
			public const int security_code_hdr_txt = 2131493270;
			
			public const int select_btn = 2131493390;
			
			public const int select_dialog_listview = 2131493091;
			
			public const int selected = 2131493015;
			
			public const int selection_ll = 2131493500;
			
			public const int selection_text = 2131493501;
			
			public const int selector = 2131493698;
			
			public const int separator = 2131494005;
			
			public const int service_command_list_view = 2131493971;
			
			public const int service_pvar_list_view = 2131493970;
			
			public const int session_active_status = 2131493738;
			
			public const int session_activity = 2131493736;
			
			public const int session_close = 2131493737;
			
			public const int session_current_status = 2131493739;
			
			public const int session_icon = 2131493732;
			
			public const int session_info_layout = 2131493733;
			
			public const int session_list = 2131493743;
			
			public const int session_name = 2131493735;
			
			public const int session_status = 2131493734;
			
			public const int sessions_ll = 2131493780;
			
			public const int settings_btn = 2131493373;
			
			public const int settings_button = 2131493341;
			
			public const int share_btn = 2131493623;
			
			public const int share_button = 2131493485;
			
			public const int share_info_txt = 2131493148;
			
			public const int shared = 2131493625;
			
			public const int shared_by_me_image = 2131493463;
			
			public const int shared_rl = 2131493458;
			
			public const int shared_text = 2131493462;
			
			public const int shared_with_me_image = 2131493461;
			
			public const int short_desc_text = 2131493897;
			
			public const int shortcut = 2131493067;
			
			public const int showCustom = 2131492983;
			
			public const int showHome = 2131492984;
			
			public const int showTitle = 2131492985;
			
			public const int slider = 2131493291;
			
			public const int smallLabel = 2131493309;
			
			public const int snackbar_action = 2131492886;
			
			public const int snackbar_text = 2131492887;
			
			public const int snap = 2131493012;
			
			public const int snapMargins = 2131493013;
			
			public const int soft_device_list = 2131493385;
			
			public const int soft_panel_all_button = 2131493928;
			
			public const int soft_panel_item_description = 2131493967;
			
			public const int soft_panel_item_title = 2131493965;
			
			public const int soft_panel_item_type = 2131493966;
			
			public const int soft_panel_list = 2131493968;
			
			public const int softdevice_name_txt = 2131493329;
			
			public const int softdevice_review_type_button = 2131494056;
			
			public const int softpanel_content = 2131493152;
			
			public const int sort_order_selector = 2131493840;
			
			public const int sort_order_text = 2131493839;
			
			public const int spacer = 2131493051;
			
			public const int spam_checkbox = 2131493853;
			
			public const int spinner = 2131493292;
			
			public const int split_action_bar = 2131492872;
			
			public const int src_atop = 2131492990;
			
			public const int src_in = 2131492991;
			
			public const int src_over = 2131492992;
			
			public const int standard = 2131492955;
			
			public const int start = 2131492976;
			
			public const int start_stop_dapp_switch = 2131493484;
			
			public const int stat_count = 2131493836;
			
			public const int stat_image = 2131493835;
			
			public const int stats_details_list = 2131493232;
			
			public const int stats_details_ll = 2131493231;
			
			public const int stats_divider = 2131493901;
			
			public const int stats_divider_2 = 2131493921;
			
			public const int stats_ll = 2131493228;
			
			public const int status_bar_latest_event_content = 2131493660;
			
			public const int status_container = 2131493551;
			
			public const int status_holder_layout = 2131493252;
			
			public const int status_text = 2131493812;
			
			public const int store_item_list = 2131493957;
			
			public const int store_item_list_name = 2131493954;
			
			public const int store_items = 2131493952;
			
			public const int stretch = 2131493021;
			
			public const int stringView = 2131493885;
			
			public const int studio = 2131493460;
			
			public const int studio_ll = 2131493370;
			
			public const int studio_text = 2131493371;
			
			public const int subject = 2131493160;
			
			public const int submenuarrow = 2131493068;
			
			public const int submit_area = 2131493088;
			
			public const int submit_button = 2131493297;
			
			public const int subtitle = 2131493377;
			
			public const int subtitle_txt = 2131493151;
			
			public const int surface_view = 2131493036;
			
			public const int swiperefresh = 2131493133;
			
			public const int tabMode = 2131492980;
			
			public const int tabs = 2131493161;
			
			public const int tag_text = 2131493337;
			
			public const int tag_transition_group = 2131492894;
			
			public const int tag_unhandled_key_event_manager = 2131492895;
			
			public const int tag_unhandled_key_listeners = 2131492896;
			
			public const int terminate_account_btn = 2131493125;
			
			public const int terms_webview = 2131493993;
			
			public const int text = 2131492897;
			
			public const int text2 = 2131492898;
			
			public const int textSpacerNoButtons = 2131493057;
			
			public const int textSpacerNoTitle = 2131493056;
			
			public const int textStart = 2131493020;
			
			public const int text_headline = 2131493438;
			
			public const int text_input = 2131493892;
			
			public const int text_input_password_toggle = 2131493320;
			
			public const int textinput_counter = 2131492888;
			
			public const int textinput_error = 2131492889;
			
			public const int textinput_helper_text = 2131492890;
			
			public const int texture_view = 2131493037;
			
			public const int thanks_content_txt = 2131493564;
			
			public const int third_party_notices_text = 2131493101;
			
			public const int thumbnail_img = 2131494043;
			
			public const int time = 2131493666;
			
			public const int timeDurationInput = 2131494019;
			
			public const int timestamp = 2131493882;
			
			public const int timestamp_divider = 2131493708;
			
			public const int timestamp_ll = 2131493701;
			
			public const int timestamp_text = 2131493145;
			
			public const int timestamp_txt = 2131493128;
			
			public const int timezone_desc_txt = 2131493117;
			
			public const int timezone_hdr_txt = 2131493116;
			
			public const int timezone_txt = 2131493118;
			
			public const int title = 2131492899;
			
			public const int titleAndValue = 2131493889;
			
			public const int titleDividerNoCustom = 2131493064;
			
			public const int title_checkbox = 2131493155;
			
			public const int title_container = 2131493867;
			
			public const int title_dapp_alert = 2131493786;
			
			public const int title_dapp_shared = 2131493784;
			
			public const int title_device_access = 2131493790;
			
			public const int title_device_alert = 2131493788;
			
			public const int title_device_ownership = 2131493792;
			
			public const int title_edit = 2131493411;
			
			public const int title_edit_text = 2131493156;
			
			public const int title_qna_new_answers = 2131493801;
			
			public const int title_showroom_maker_wanted = 2131493797;
			
			public const int title_showroom_publishing = 2131493795;
			
			public const int title_showroom_reviews = 2131493799;
			
			public const int title_template = 2131493062;
			
			public const int title_text = 2131493144;
			
			public const int title_txt = 2131493127;
			
			public const int title_view = 2131493969;
			
			public const int title_whatsnew_dapps = 2131493805;
			
			public const int title_whatsnew_devices = 2131493803;
			
			public const int title_whatsnew_maker_wanted = 2131493807;
			
			public const int toggle = 2131493288;
			
			public const int toggle_img = 2131493391;
			
			public const int toolbar = 2131493543;
			
			public const int top = 2131492977;
			
			public const int topPanel = 2131493061;
			
			public const int tos_text = 2131493097;
			
			public const int touch_outside = 2131493313;
			
			public const int transition_current_scene = 2131492879;
			
			public const int transition_layout_save = 2131492880;
			
			public const int transition_position = 2131492881;
			
			public const int transition_scene_layoutid_cache = 2131492882;
			
			public const int transition_transform = 2131492883;
			
			public const int trigger_button = 2131493856;
			
			public const int tz_desc_txt = 2131493286;
			
			public const int tz_edit = 2131493287;
			
			public const int tz_hdr_txt = 2131493285;
			
			public const int tz_ll = 2131493284;
			
			public const int unavailable_bridges_layout = 2131493383;
			
			public const int unavailable_bridges_list = 2131493384;
			
			public const int uniform = 2131492993;
			
			public const int unlabeled = 2131493016;
			
			public const int unlinked_1_image = 2131493466;
			
			public const int unlinked_2_image = 2131493470;
			
			public const int unlinked_3_image = 2131493474;
			
			public const int unlinked_4_image = 2131493478;
			
			public const int unlinked_image = 2131493451;
			
			public const int unlinked_img = 2131493499;
			
			public const int up = 2131492873;
			
			public const int up_to_date_txt = 2131493188;
			
			public const int update_available_ll = 2131493190;
			
			public const int update_btn = 2131493192;
			
			public const int update_button = 2131493324;
			
			public const int update_needed_layout = 2131493512;
			
			public const int update_txt = 2131494022;
			
			public const int upload_images_grid_view = 2131493413;
			
			public const int us_hosting_switch = 2131493122;
			
			public const int useLogo = 2131492986;
			
			public const int useful_divider = 2131493720;
			
			public const int useful_no_text = 2131493721;
			
			public const int useful_q_text = 2131493718;
			
			public const int useful_rl = 2131493717;
			
			public const int useful_text = 2131493723;
			
			public const int useful_yes_text = 2131493719;
			
			public const int user_bio = 2131493694;
			
			public const int user_display_name = 2131493693;
			
			public const int user_fullname_txt = 2131493615;
			
			public const int user_img = 2131493614;
			
			public const int user_unavailable_text = 2131493697;
			
			public const int verification_code_desc_txt = 2131493274;
			
			public const int verification_code_edit = 2131493275;
			
			public const int verification_code_hdr_txt = 2131493273;
			
			public const int version_hdr_text = 2131493183;
			
			public const int version_history_all_btn = 2131493915;
			
			public const int version_history_list = 2131493197;
			
			public const int version_list = 2131493397;
			
			public const int version_number_txt = 2131494034;
			
			public const int version_picker = 2131493332;
			
			public const int version_picker_ll = 2131493331;
			
			public const int version_rl = 2131493182;
			
			public const int version_text = 2131493094;
			
			public const int vertical = 2131492961;
			
			public const int vetting_description = 2131494035;
			
			public const int vetting_results = 2131494036;
			
			public const int vetting_rl = 2131493389;
			
			public const int video_list = 2131493417;
			
			public const int video_player = 2131494046;
			
			public const int video_thumbnail_view = 2131493990;
			
			public const int videos_title_text = 2131493416;
			
			public const int view_all_btn = 2131493729;
			
			public const int view_all_button = 2131493964;
			
			public const int view_all_ll = 2131493728;
			
			public const int view_btn = 2131493565;
			
			public const int view_def_btn = 2131493194;
			
			public const int view_header = 2131493441;
			
			public const int view_in_home_btn = 2131493347;
			
			public const int view_offset_helper = 2131492891;
			
			public const int viewpager = 2131493164;
			
			public const int visible = 2131494058;
			
			public const int volume_item_container = 2131493600;
			
			public const int vote_btn = 2131493922;
			
			public const int vote_divider = 2131493704;
			
			public const int vote_icon = 2131493705;
			
			public const int vote_layout = 2131493703;
			
			public const int vote_text = 2131493706;
			
			public const int web_update_details = 2131493445;
			
			public const int website_ll = 2131493103;
			
			public const int webview_web = 2131494049;
			
			public const int what_is_dalvadex_text = 2131493095;
			
			public const int what_is_text = 2131493746;
			
			public const int whats_new_title = 2131494023;
			
			public const int whats_new_txt = 2131494024;
			
			public const int wide = 2131492956;
			
			public const int withText = 2131493007;
			
			public const int wrap_content = 2131492994;
			
			public const int wrapper_attachments = 2131493429;
			
			public const int wrapper_feedback = 2131493424;
			
			public const int wrapper_feedback_scroll = 2131493423;
			
			public const int wrapper_messages = 2131493432;
			
			public const int wrapper_messages_buttons = 2131493434;
			
			public const int write_review_btn = 2131493912;
			
			public const int yes_count_text = 2131493923;
			
			public const int zoom = 2131493035;
		}
	}
}
#pragma warning restore 1591
