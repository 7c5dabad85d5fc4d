using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using DataLayer;

#nullable disable

namespace Controller.Migrations
{
    public partial class newtable : Migration
    {
        /// <summary>
        /// The migration tooling calls this method to rebuild the model as it stood when this
        /// migration was made. The next migration is found by diffing the live model against this
        /// snapshot, so any edit here changes what the tooling believes the database already holds.
        /// Keep this method in step with the migrations that were actually applied.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The product version records which tooling wrote this snapshot. It is metadata only
            // and does not alter the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            // This turns on auto-increment for the int keys that follow. Each key still calls
            // UseMySqlIdentityColumn, which marks it as an AUTO_INCREMENT column in MySQL.
            MySqlModelBuilderExtensions.AutoIncrementColumns(modelBuilder);

            // ApplicationUser is the Identity user table. It keeps an optional company link and is
            // the owner of trucks and checklist transactions.
            modelBuilder.Entity("DataLayer.Models.Authentication.User.ApplicationUser", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<int>("AccessFailedCount")
                        .HasColumnType("int");

                    b.Property<int?>("CompanyId")
                        .HasColumnType("int");

                    b.Property<string>("ConcurrencyStamp")
                        .HasColumnType("longtext");

                    b.Property<string>("Email")
                        .HasColumnType("longtext");

                    b.Property<bool>("EmailConfirmed")
                        .HasColumnType("tinyint(1)");

                    b.Property<bool>("LockoutEnabled")
                        .HasColumnType("tinyint(1)");

                    b.Property<DateTimeOffset?>("LockoutEnd")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("NormalizedEmail")
                        .HasColumnType("longtext");

                    b.Property<string>("NormalizedUserName")
                        .HasColumnType("longtext");

                    b.Property<string>("PasswordHash")
                        .HasColumnType("longtext");

                    b.Property<string>("PhoneNumber")
                        .HasColumnType("longtext");

                    b.Property<bool>("PhoneNumberConfirmed")
                        .HasColumnType("tinyint(1)");

                    // Roles is a required string on the user row, separate from the IdentityRole
                    // table seeded below. Nothing in this model ties the two together.
                    b.Property<string>("Roles")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("SecurityStamp")
                        .HasColumnType("longtext");

                    b.Property<bool>("TwoFactorEnabled")
                        .HasColumnType("tinyint(1)");

                    b.Property<string>("UserName")
                        .HasColumnType("longtext");

                    // User_Status uses tinyint(1) and bool. Most Master tables use int status
                    // instead, so status checks differ by table.
                    b.Property<bool>("User_Status")
                        .HasColumnType("tinyint(1)");

                    // The audit columns here are datetime(6) and nullable. The Master tables use
                    // timestamp for the same names, which brings the 2038 range limit and
                    // time-zone conversion.
                    b.Property<DateTime?>("created_at")
                        .HasColumnType("datetime(6)");

                    b.Property<int?>("created_by")
                        .HasColumnType("int");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("datetime(6)");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int");

                    // This is capped at 36 characters here, while CaraiUser_Creation stores
                    // driving_licenceno in 50. A value copied across must fit in 36.
                    b.Property<string>("driving_licenceno")
                        .HasMaxLength(36)
                        .HasColumnType("varchar(36)");

                    b.Property<string>("firstname")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)");

                    // forget_otp is required and holds at most 6 characters. Every ApplicationUser
                    // insert must supply a value, even when no OTP has been issued, and a
                    // seven-character code is rejected.
                    b.Property<string>("forget_otp")
                        .IsRequired()
                        .HasMaxLength(6)
                        .HasColumnType("varchar(6)");

                    b.Property<string>("lastname")
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)");

                    // login_otp is required like forget_otp, but as longtext it has no length
                    // limit.
                    b.Property<string>("login_otp")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("datetime(6)");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int");

                    // Only CompanyId is indexed. Lookups on Email or UserName are not, as those
                    // columns are longtext and cannot be indexed in full.
                    b.HasKey("Id");

                    b.HasIndex("CompanyId");

                    b.ToTable("ApplicationUser", (string)null);
                });

            // Checklist_Items is the older checklist item table, keyed to Checklist_Master. It is
            // unrelated to ck_items.
            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Items", b =>
                {
                    b.Property<int>("Chk_Items_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Chk_Items_Id"));

                    b.Property<string>("Checklist_Item")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("Chk_Master_Id")
                        .HasColumnType("int");

                    b.Property<string>("Item_ImagePath")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Chk_Items_Id");

                    b.HasIndex("Chk_Master_Id");

                    b.ToTable("Checklist_Items", (string)null);
                });

            // Checklist_Master is the parent of Checklist_Items, and deleting it cascades down the
            // chain.
            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Master", b =>
                {
                    b.Property<int>("Chk_Master_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Chk_Master_Id"));

                    b.Property<string>("Checklist_Master_Value")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<bool>("Chk_Master_Status")
                        .HasColumnType("tinyint(1)");

                    b.Property<string>("Master_ImagePath")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Chk_Master_Id");

                    b.ToTable("Checklist_Master", (string)null);
                });

            // Checklist_Sub_Items is stored in the Checklist_Subitems table, a name that differs
            // from the class.
            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Sub_Items", b =>
                {
                    b.Property<int>("Chk_Subitems_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Chk_Subitems_Id"));

                    b.Property<int>("Chk_Items_Id")
                        .HasColumnType("int");

                    b.Property<string>("Sub_HeadItem")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Sub_Item")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Chk_Subitems_Id");

                    b.HasIndex("Chk_Items_Id");

                    b.ToTable("Checklist_Subitems", (string)null);
                });

            // Checklist_Transaction records one checklist result per item, sub-item, truck and
            // user, with every link required.
            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Transaction", b =>
                {
                    b.Property<int>("Chk_Tran_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Chk_Tran_Id"));

                    b.Property<string>("Chk_Comments")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Chk_Image_Path")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("Chk_Items_Id")
                        .HasColumnType("int");

                    b.Property<int>("Chk_Master_Id")
                        .HasColumnType("int");

                    b.Property<int>("Chk_Status")
                        .HasColumnType("int");

                    b.Property<int>("Chk_Subitems_Id")
                        .HasColumnType("int");

                    b.Property<string>("Chk_additional_cmts")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("Trans_CreatedBy")
                        .HasColumnType("int");

                    b.Property<DateTime?>("Trans_CreatedOn")
                        .HasColumnType("datetime(6)");

                    b.Property<int>("Transaction_Id")
                        .HasColumnType("int");

                    b.Property<int>("TruckId")
                        .HasColumnType("int");

                    b.Property<int>("UserId")
                        .HasColumnType("int");

                    b.HasKey("Chk_Tran_Id");

                    b.HasIndex("Chk_Items_Id");

                    b.HasIndex("Chk_Master_Id");

                    b.HasIndex("Chk_Subitems_Id");

                    b.HasIndex("TruckId");

                    b.HasIndex("UserId");

                    b.ToTable("checklist_mas_transaction", (string)null);
                });

            // Notification_Creation has no foreign keys. from_user and to_user are plain ints.
            modelBuilder.Entity("DataLayer.Models.Child.Mob_Notification.Notification_Creation", b =>
                {
                    b.Property<int>("notification_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("notification_id"));

                    b.Property<int?>("from_user")
                        .HasColumnType("int")
                        .HasColumnName("from_user");

                    // The ulong mapped to "bit" is how the provider stores a single-bit flag here.
                    // Reads give 0 or 1 as a number, not a bool, so code must compare against 0 or
                    // 1.
                    b.Property<ulong>("is_read")
                        .HasColumnType("bit")
                        .HasColumnName("is_read");

                    // notif_date is non-nullable and of type timestamp. MySQL timestamp covers
                    // only 1970 to 2038 and is converted from the session time zone to UTC when
                    // stored. A DateTime outside that range fails on insert.
                    b.Property<DateTime>("notif_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("notif_date");

                    // The column type is "varchar" with no length in the type string. The size
                    // comes from HasMaxLength(255) on the line above, so changing only one of the
                    // two leaves the model and the DDL out of agreement.
                    b.Property<string>("notif_message")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("notif_message");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<int>("to_user")
                        .HasColumnType("int")
                        .HasColumnName("to_user");

                    b.HasKey("notification_id");

                    // This is the only ToTable call without the (string)null schema argument. The
                    // table name alone is what matters on MySQL, which has no separate schemas.
                    b.ToTable("Notification_Creations_Master");
                });

            // ck_item is the seeded inspection item table, grouped under ck_master.
            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_item", b =>
                {
                    b.Property<int>("item_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("item_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("item_id"));

                    b.Property<int>("ck_id")
                        .HasColumnType("int")
                        .HasColumnName("ck_id");

                    b.Property<string>("ck_item_icon")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("ck_item_icon");

                    b.Property<string>("ck_item_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("ck_item_name");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.HasKey("item_id");

                    b.HasIndex("ck_id");

                    b.ToTable("ck_items", (string)null);

                    // Seed rows carry explicit keys, and the tooling compares them by key.
                    // Changing a value produces an UPDATE in the next migration, removing a row
                    // produces a DELETE, and a new row needs the next free item_id (96 onward).
                    // Every ck_id used here must exist in the ck_masters seed below, or the insert
                    // fails on the foreign key.
                    b.HasData(
                        new { item_id = 1, ck_id = 1, ck_item_icon = "/Checklist_Images/belt_driven_alternator.png", ck_item_name = "Belt Driven Alternator", status = 1 },
                        new { item_id = 2, ck_id = 1, ck_item_icon = "/Checklist_Images/belt_driven_water_pump.png", ck_item_name = "Belt Driven Water Pump", status = 1 },
                        new { item_id = 3, ck_id = 1, ck_item_icon = "/Checklist_Images/brake_chamber.png", ck_item_name = "Brake Chamber", status = 1 },
                        new { item_id = 4, ck_id = 1, ck_item_icon = "/Checklist_Images/brake_drum.png", ck_item_name = "Brake Drum", status = 1 },
                        new { item_id = 5, ck_id = 1, ck_item_icon = "/Checklist_Images/brake_hose.png", ck_item_name = "Brake Hose", status = 1 },
                        new { item_id = 6, ck_id = 1, ck_item_icon = "/Checklist_Images/Brake_Lining2.png", ck_item_name = "Brake Lining", status = 1 },
                        new { item_id = 7, ck_id = 1, ck_item_icon = "/Checklist_Images/caste_nuts_and_cotter_pins.png", ck_item_name = "Caste Nuts and Cotter Pins", status = 1 },
                        new { item_id = 8, ck_id = 1, ck_item_icon = "/Checklist_Images/coolant_reservoir.png", ck_item_name = "Coolant Reservoir", status = 1 },
                        new { item_id = 9, ck_id = 1, ck_item_icon = "/Checklist_Images/drag_link.png", ck_item_name = "Drag Link", status = 1 },
                        new { item_id = 10, ck_id = 1, ck_item_icon = "/Checklist_Images/gear_box_and_hoses.png", ck_item_name = "Gear Box and Hoses", status = 1 },
                        new { item_id = 11, ck_id = 1, ck_item_icon = "/Checklist_Images/gear_driven_air_compressor.png", ck_item_name = "Gear Driven Air Compressor", status = 1 },
                        new { item_id = 12, ck_id = 1, ck_item_icon = "/Checklist_Images/gear_driven_power_steering_pump.png", ck_item_name = "Gear Driven Power Steering Pump", status = 1 },
                        new { item_id = 13, ck_id = 1, ck_item_icon = "/Checklist_Images/general_hoses.png", ck_item_name = "General Hoses (Passenger and Driver’s Side)", status = 1 },
                        new { item_id = 14, ck_id = 1, ck_item_icon = "/Checklist_Images/hub_seal.png", ck_item_name = "Hub Seal", status = 1 },
                        new { item_id = 15, ck_id = 1, ck_item_icon = "/Checklist_Images/leaf_springs.png", ck_item_name = "Leaf Springs", status = 1 },
                        new { item_id = 16, ck_id = 1, ck_item_icon = "/Checklist_Images/leaks.png", ck_item_name = "Leaks", status = 1 },
                        new { item_id = 17, ck_id = 1, ck_item_icon = "/Checklist_Images/lug_nuts.png", ck_item_name = "Lug Nuts", status = 1 },
                        new { item_id = 18, ck_id = 1, ck_item_icon = "/Checklist_Images/oil_level.png", ck_item_name = "Oil Level", status = 1 },
                        new { item_id = 19, ck_id = 1, ck_item_icon = "/Checklist_Images/pitman_arm.png", ck_item_name = "Pitman Arm", status = 1 },
                        new { item_id = 20, ck_id = 1, ck_item_icon = "/Checklist_Images/power_steering_fluid_reservoir.png", ck_item_name = "Power Steering Fluid Reservoir", status = 1 },
                        new { item_id = 21, ck_id = 1, ck_item_icon = "/Checklist_Images/rim.png", ck_item_name = "Rim", status = 1 },
                        new { item_id = 22, ck_id = 1, ck_item_icon = "/Checklist_Images/shock_absorber.png", ck_item_name = "Shock Absorber", status = 1 },
                        new { item_id = 23, ck_id = 1, ck_item_icon = "/Checklist_Images/slack_adjuster_and_push_rod.png", ck_item_name = "Slack Adjuster and Push Rod", status = 1 },
                        new { item_id = 24, ck_id = 1, ck_item_icon = "/Checklist_Images/spring_hanger.png", ck_item_name = "Spring Hanger", status = 1 },
                        new { item_id = 25, ck_id = 1, ck_item_icon = "/Checklist_Images/steering_column.png", ck_item_name = "Steering Column", status = 1 },
                        new { item_id = 26, ck_id = 1, ck_item_icon = "/Checklist_Images/steer_tire.png", ck_item_name = "Steer Tire", status = 1 },
                        new { item_id = 27, ck_id = 1, ck_item_icon = "/Checklist_Images/tie_rod.png", ck_item_name = "Tie Rod", status = 1 },
                        new { item_id = 28, ck_id = 1, ck_item_icon = "/Checklist_Images/u_bolts.png", ck_item_name = "U-Bolts", status = 1 },
                        new { item_id = 29, ck_id = 2, ck_item_icon = "/Checklist_Images/Airbag.png", ck_item_name = "Airbag", status = 1 },
                        new { item_id = 30, ck_id = 2, ck_item_icon = "/Checklist_Images/BeltDriven_WaterPump.png", ck_item_name = "Axle Seal", status = 1 },
                        new { item_id = 31, ck_id = 2, ck_item_icon = "/Checklist_Images/Brake_Chamber2.png", ck_item_name = "Brake Chamber", status = 1 },
                        new { item_id = 32, ck_id = 2, ck_item_icon = "/Checklist_Images/Brake_Drum2.png", ck_item_name = "Brake Drum", status = 1 },
                        new { item_id = 33, ck_id = 2, ck_item_icon = "/Checklist_Images/Brake_Hose2.png", ck_item_name = "Brake Hose", status = 1 },
                        new { item_id = 34, ck_id = 2, ck_item_icon = "/Checklist_Images/Brake_Lining2.png", ck_item_name = "Brake Lining", status = 1 },
                        new { item_id = 35, ck_id = 2, ck_item_icon = "/Checklist_Images/Catwalk_Steps.png", ck_item_name = "Catwalk and Steps", status = 1 },
                        new { item_id = 36, ck_id = 2, ck_item_icon = "/Checklist_Images/Door_Hinges.png", ck_item_name = "Door and Hinges", status = 1 },
                        new { item_id = 37, ck_id = 2, ck_item_icon = "/Checklist_Images/Drive_Shaft.png", ck_item_name = "Drive Shaft", status = 1 },
                        new { item_id = 38, ck_id = 2, ck_item_icon = "/Checklist_Images/Drive_Tire.png", ck_item_name = "Drive Tire", status = 1 },
                        new { item_id = 39, ck_id = 2, ck_item_icon = "/Checklist_Images/Exhaust_System.png", ck_item_name = "Exhaust System", status = 1 },
                        new { item_id = 40, ck_id = 2, ck_item_icon = "/Checklist_Images/Frame_Cross_Members.png", ck_item_name = "Frame and Cross Members", status = 1 },
                        new { item_id = 41, ck_id = 2, ck_item_icon = "/Checklist_Images/Fuel_Tank.png", ck_item_name = "Fuel Tank", status = 1 },
                        new { item_id = 42, ck_id = 2, ck_item_icon = "/Checklist_Images/Lug_Nuts2.png", ck_item_name = "Lug Nuts", status = 1 },
                        new { item_id = 43, ck_id = 2, ck_item_icon = "/Checklist_Images/Lug_Nuts2.png", ck_item_name = "Mirrors", status = 1 },
                        new { item_id = 44, ck_id = 2, ck_item_icon = "/Checklist_Images/Mud_Flap.png", ck_item_name = "Mud Flap", status = 1 },
                        new { item_id = 45, ck_id = 2, ck_item_icon = "/Checklist_Images/Rim2.png", ck_item_name = "Rim", status = 1 },
                        new { item_id = 46, ck_id = 2, ck_item_icon = "/Checklist_Images/Shock_Absorber2.png", ck_item_name = "Shock Absorber", status = 1 },
                        new { item_id = 47, ck_id = 2, ck_item_icon = "/Checklist_Images/SlackAdjuster_PushRod2.png", ck_item_name = "Slack Adjuster and Push Rod", status = 1 },
                        new { item_id = 48, ck_id = 2, ck_item_icon = "/Checklist_Images/Spacing2.png", ck_item_name = "Spacing", status = 1 },
                        new { item_id = 49, ck_id = 2, ck_item_icon = "/Checklist_Images/SpringArm2.png", ck_item_name = "Spring Arm", status = 1 },
                        new { item_id = 50, ck_id = 2, ck_item_icon = "/Checklist_Images/Spring_Mount2.png", ck_item_name = "Spring Mount", status = 1 },
                        new { item_id = 51, ck_id = 2, ck_item_icon = "/Checklist_Images/UBolts2.png", ck_item_name = "U-Bolts", status = 1 },
                        new { item_id = 52, ck_id = 3, ck_item_icon = "/Checklist_Images/Air_Lines3.png", ck_item_name = "Air Lines", status = 1 },
                        new { item_id = 53, ck_id = 3, ck_item_icon = "/Checklist_Images/Apron.png", ck_item_name = "Apron", status = 1 },
                        new { item_id = 54, ck_id = 3, ck_item_icon = "/Checklist_Images/Clearance.png", ck_item_name = "Clearance", status = 1 },
                        new { item_id = 55, ck_id = 3, ck_item_icon = "/Checklist_Images/ElectricLine.png", ck_item_name = "Electric Line", status = 1 },
                        new { item_id = 56, ck_id = 3, ck_item_icon = "/Checklist_Images/Gap.png", ck_item_name = "Gap", status = 1 },
                        new { item_id = 57, ck_id = 3, ck_item_icon = "/Checklist_Images/GladHands.png", ck_item_name = "Glad Hands", status = 1 },
                        new { item_id = 58, ck_id = 3, ck_item_icon = "/Checklist_Images/KingPin.png", ck_item_name = "King Pin", status = 1 },
                        new { item_id = 59, ck_id = 3, ck_item_icon = "/Checklist_Images/LockingJaws.png", ck_item_name = "Locking Jaws", status = 1 },
                        new { item_id = 60, ck_id = 3, ck_item_icon = "/Checklist_Images/MountingBolts.png", ck_item_name = "Mounting Bolts", status = 1 },
                        new { item_id = 61, ck_id = 3, ck_item_icon = "/Checklist_Images/Platform.png", ck_item_name = "Platform", status = 1 },
                        new { item_id = 62, ck_id = 3, ck_item_icon = "/Checklist_Images/ReleaseArm.png", ck_item_name = "Release Arm", status = 1 },
                        new { item_id = 63, ck_id = 3, ck_item_icon = "/Checklist_Images/SkidPlate.png", ck_item_name = "Skid Plate", status = 1 },
                        new { item_id = 64, ck_id = 3, ck_item_icon = "/Checklist_Images/Sliding_WheelLockingPin.png", ck_item_name = "Sliding Fifth Wheel Locking Pin", status = 1 },
                        new { item_id = 65, ck_id = 4, ck_item_icon = "/Checklist_Images/Airbag4.png", ck_item_name = "Airbag", status = 1 },
                        new { item_id = 66, ck_id = 4, ck_item_icon = "/Checklist_Images/AxleSeal4.png", ck_item_name = "Axle Seal", status = 1 },
                        new { item_id = 67, ck_id = 4, ck_item_icon = "/Checklist_Images/AxleSeal4.png", ck_item_name = "Brake Chamber", status = 1 },
                        new { item_id = 68, ck_id = 4, ck_item_icon = "/Checklist_Images/BrakeDrum4.png", ck_item_name = "Brake Drum", status = 1 },
                        new { item_id = 69, ck_id = 4, ck_item_icon = "/Checklist_Images/Brake_Hose4.png", ck_item_name = "Brake Hose", status = 1 },
                        new { item_id = 70, ck_id = 4, ck_item_icon = "/Checklist_Images/BrakeLining4.png", ck_item_name = "Brake Lining", status = 1 },
                        new { item_id = 71, ck_id = 4, ck_item_icon = "/Checklist_Images/Frame_CrossMembers4.png", ck_item_name = "Frame and Cross Members", status = 1 },
                        new { item_id = 72, ck_id = 4, ck_item_icon = "/Checklist_Images/HeaderBoard.png", ck_item_name = "Header Board", status = 1 },
                        new { item_id = 73, ck_id = 4, ck_item_icon = "/Checklist_Images/LandingGear.png", ck_item_name = "Landing Gear", status = 1 },
                        new { item_id = 74, ck_id = 4, ck_item_icon = "/Checklist_Images/LugNuts4.png", ck_item_name = "Lug Nuts", status = 1 },
                        new { item_id = 75, ck_id = 4, ck_item_icon = "/Checklist_Images/Rim4.png", ck_item_name = "Rim", status = 1 },
                        new { item_id = 76, ck_id = 4, ck_item_icon = "/Checklist_Images/RearDoorHinges4.png", ck_item_name = "Rear Door and Hinges", status = 1 },
                        new { item_id = 77, ck_id = 4, ck_item_icon = "/Checklist_Images/ShockAbsorber4.png", ck_item_name = "Shock Absorber", status = 1 },
                        new { item_id = 78, ck_id = 4, ck_item_icon = "/Checklist_Images/Slack_AdjusterPushRod4.png", ck_item_name = "Slack Adjuster and Push Rod", status = 1 },
                        new { item_id = 79, ck_id = 4, ck_item_icon = "/Checklist_Images/Tandem_FrameRelease.png", ck_item_name = "Tandem Frame and Release", status = 1 },
                        new { item_id = 80, ck_id = 4, ck_item_icon = "/Checklist_Images/TrailerTire4.png", ck_item_name = "Trailer Tire", status = 1 },
                        new { item_id = 81, ck_id = 5, ck_item_icon = "/Checklist_Images/Front_truck.png", ck_item_name = "Front of the truck", status = 1 },
                        new { item_id = 82, ck_id = 5, ck_item_icon = "/Checklist_Images/Bothsides_truck.png", ck_item_name = "Both sides of the truck", status = 1 },
                        new { item_id = 83, ck_id = 5, ck_item_icon = "/Checklist_Images/Rear_truck.png", ck_item_name = "Rear of the truck", status = 1 },
                        new { item_id = 84, ck_id = 5, ck_item_icon = "/Checklist_Images/Font_of_trailer.png", ck_item_name = "Front of trailer", status = 1 },
                        new { item_id = 85, ck_id = 5, ck_item_icon = "/Checklist_Images/Bothsides_trailer.png", ck_item_name = "Both sides of the trailer", status = 1 },
                        new { item_id = 86, ck_id = 5, ck_item_icon = "/Checklist_Images/Rear_trailer.png", ck_item_name = "Rear of the trailer", status = 1 },
                        new { item_id = 87, ck_id = 6, ck_item_icon = "/Checklist_Images/Safety_Items.png", ck_item_name = "Safety Items", status = 1 },
                        new { item_id = 88, ck_id = 6, ck_item_icon = "/Checklist_Images/Windshield_Mirrors.png", ck_item_name = "Windshield and Mirrors", status = 1 },
                        new { item_id = 89, ck_id = 6, ck_item_icon = "/Checklist_Images/Windshield_WipersWashers.png", ck_item_name = "Windshield Wipers and Washers", status = 1 },
                        new { item_id = 90, ck_id = 6, ck_item_icon = "/Checklist_Images/Heater_Defroster.png", ck_item_name = "Heater and Defroster", status = 1 },
                        new { item_id = 91, ck_id = 6, ck_item_icon = "/Checklist_Images/Dashboard_light.png", ck_item_name = "Dashboard light indicators", status = 1 },
                        new { item_id = 92, ck_id = 6, ck_item_icon = "/Checklist_Images/Safe_Start.png", ck_item_name = "Safe Start", status = 1 },
                        new { item_id = 93, ck_id = 6, ck_item_icon = "/Checklist_Images/PressureTest.png", ck_item_name = "Air Brake Test", status = 1 },
                        new { item_id = 94, ck_id = 6, ck_item_icon = "/Checklist_Images/Parking_Brakes.png", ck_item_name = "Parking Brakes", status = 1 },
                        new { item_id = 95, ck_id = 6, ck_item_icon = "/Checklist_Images/Service_BrakeCheck.png", ck_item_name = "Service Brake Check", status = 1 });
                });

            // ck_master holds the six seeded inspection sections.
            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_master", b =>
                {
                    b.Property<int>("ck_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ck_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("ck_id"));

                    // The "text" type holds up to 65,535 bytes. Multi-byte characters count more
                    // than once toward that limit.
                    b.Property<string>("ck_description")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("ck_description");

                    b.Property<string>("ck_master_icon")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("ck_master_icon");

                    b.Property<string>("ck_title")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("ck_title");

                    b.Property<int>("Status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.HasKey("ck_id");

                    b.ToTable("ck_masters", (string)null);

                    // Seeding these six masters with fixed ids 1–6 is what lets the ck_items seed
                    // refer to them by number. Deleting a seeded master would cascade to its items
                    // and sub-items.
                    b.HasData(
                        new { ck_id = 1, Status = 1, ck_description = "Engine Block. The engine block is the backbone of your vehicle's engine. ...", ck_master_icon = "/Checklist_Images/Engine_Compartment.png", ck_title = "Engine Compartment" },
                        new { ck_id = 2, Status = 1, ck_description = "Driver Door Fuel Area is to provide access to the vehicle’s fuel tank for refueling...", ck_master_icon = "/Checklist_Images/Driver_Door_Fuel_Area.png", ck_title = "Driver Door Fuel Area" },
                        new { ck_id = 3, Status = 1, ck_description = "In mechanical or electrical systems, a coupling area might refer to the region or surface where two components interact or connect...", ck_master_icon = "/Checklist_Images/Coupling_Area.png", ck_title = "Coupling Area" },
                        new { ck_id = 4, Status = 1, ck_description = "Trailers are primarily used to transport goods, materials, and equipment from one location to another...", ck_master_icon = "/Checklist_Images/Trailer.png", ck_title = "Trailer" },
                        new { ck_id = 5, Status = 1, ck_description = "A light check refers to the process of inspecting and verifying the operation of various lighting components on a vehicle or trailer to ensure they are functioning correctly...", ck_master_icon = "/Checklist_Images/Light_Check.png", ck_title = "Light Check" },
                        new { ck_id = 6, Status = 1, ck_description = "An in-cab inspection ensures that all essential systems and components within the vehicle's cabin are functioning properly before the vehicle is operated...", ck_master_icon = "/Checklist_Images/InCab_Inspection_BrakeTest.png", ck_title = "In-Cab Inspection and Brake Tests" });
                });

            // ck_subitem holds the seeded inspection steps under each item.
            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_subitem", b =>
                {
                    b.Property<int>("sub_item_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("sub_item_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("sub_item_id"));

                    // Sub-item descriptions use text, with a limit of 65,535 bytes.
                    b.Property<string>("ck_subitem_description")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("ck_subitem_description");

                    b.Property<string>("ck_subitem_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("ck_subitem_name");

                    b.Property<int>("item_id")
                        .HasColumnType("int")
                        .HasColumnName("item_id");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.HasKey("sub_item_id");

                    b.HasIndex("item_id");

                    b.ToTable("ck_subitems", (string)null);

                    // Sub-items mostly map one-to-one to items by matching id, 1 to 1 up to 82 to
                    // 82. From sub_item 83 the ids shift: items 82, 85, 87, 92, 93 and 94 each
                    // carry more than one sub-item. For example, item 87 has sub-items 89–93 and
                    // item 93 has 102–104. The next free sub_item_id is 108.
                    b.HasData(
                        new { sub_item_id = 1, ck_subitem_description = "Make sure all of the wires are connected. The belt should not be cracked or frayed and the free play on the belt should be between ½ to ¾ of an inch.", ck_subitem_name = "Belt Driven Alternator", item_id = 1, status = 1 },
                        new { sub_item_id = 2, ck_subitem_description = "The free play on the belt should be between ½ to ¾ of an inch. Also check all the hoses running to and from the water pump to make sure nothing is leaking.", ck_subitem_name = "Belt Driven Water Pump", item_id = 2, status = 1 },
                        new { sub_item_id = 3, ck_subitem_description = "The brake chamber should not be leaking air.", ck_subitem_name = "Brake Chamber", item_id = 3, status = 1 },
                        new { sub_item_id = 4, ck_subitem_description = "The brake drum should be properly mounted and secure.", ck_subitem_name = "Brake Drum", item_id = 4, status = 1 },
                        new { sub_item_id = 5, ck_subitem_description = "The brake hose is rubber, so it is important to make sure it is not leaking air.", ck_subitem_name = "Brake Hose", item_id = 5, status = 1 },
                        new { sub_item_id = 6, ck_subitem_description = "Check for oil or debris on the lining. There should be at least ¼ of an inch of friction material.", ck_subitem_name = "Brake Lining", item_id = 6, status = 1 },
                        new { sub_item_id = 7, ck_subitem_description = "Make sure all three caste nuts and cotter pins are present.", ck_subitem_name = "Caste Nuts and Cotter Pins", item_id = 7, status = 1 },
                        new { sub_item_id = 8, ck_subitem_description = "The reservoir should not be leaking and must be filled to the manufacturer’s specifications.", ck_subitem_name = "Coolant Reservoir", item_id = 8, status = 1 },
                        new { sub_item_id = 9, ck_subitem_description = "Make sure the drag link is properly mounted and secure, and not cracked, bent or broken.", ck_subitem_name = "Drag Link", item_id = 9, status = 1 },
                        new { sub_item_id = 10, ck_subitem_description = "The gear box and hoses should have no abrasions, bulges or cuts, and should not be leaking.", ck_subitem_name = "Gear Box and Hoses", item_id = 10, status = 1 },
                        new { sub_item_id = 11, ck_subitem_description = "Although the air compressor is hard to see, you must make sure it is properly mounted and does not leak.", ck_subitem_name = "Gear Driven Air Compressor", item_id = 11, status = 1 },
                        new { sub_item_id = 12, ck_subitem_description = "The steering pump is located in the same place as the air compressor and is also gear driven. Ensure the steering pump is not leaking", ck_subitem_name = "Gear Driven Power Steering Pump", item_id = 12, status = 1 },
                        new { sub_item_id = 13, ck_subitem_description = "The hoses should be secure at both ends. There should be no abrasions, bulges or cuts. Fluids run through these hoses, so it is important to make sure they are not leaking.", ck_subitem_name = "General Hoses (Passenger and Driver’s Side)", item_id = 13, status = 1 },
                        new { sub_item_id = 14, ck_subitem_description = "The hub seal (or axle seal) should not be leaking and should be filled to the manufacturer’s specifications.", ck_subitem_name = "Hub Seal", item_id = 14, status = 1 },
                        new { sub_item_id = 15, ck_subitem_description = "Make sure none of the leaf springs have shifted.", ck_subitem_name = "Leaf Springs", item_id = 15, status = 1 },
                        new { sub_item_id = 16, ck_subitem_description = "Check for leaks under the truck", ck_subitem_name = "Leaks", item_id = 16, status = 1 },
                        new { sub_item_id = 17, ck_subitem_description = "There should be no lug nuts missing. Look for rust trails, powder residue and cracks around the bolt holes.", ck_subitem_name = "Lug Nuts", item_id = 17, status = 1 },
                        new { sub_item_id = 18, ck_subitem_description = "The oil level should be filled to the manufacturer’s specifications", ck_subitem_name = "Oil Level", item_id = 18, status = 1 },
                        new { sub_item_id = 19, ck_subitem_description = "Make sure the pitman arm is properly mounted and secure. It should be not cracked, bent or broken", ck_subitem_name = "Pitman Arm", item_id = 19, status = 1 },
                        new { sub_item_id = 20, ck_subitem_description = "- Make sure this reservoir is not leaking and filled to the manufacturer’s specifications", ck_subitem_name = "Power Steering Fluid Reservoir", item_id = 20, status = 1 },
                        new { sub_item_id = 21, ck_subitem_description = "The rim cannot have any unauthorized welds.", ck_subitem_name = "Rim", item_id = 21, status = 1 },
                        new { sub_item_id = 22, ck_subitem_description = "Make sure the shock absorber is not leaking. If it is leaking, the leak will be at the point where the top and bottom portion of the shock meet.", ck_subitem_name = "Shock Absorber", item_id = 22, status = 1 },
                        new { sub_item_id = 23, ck_subitem_description = "With the brakes released and pulled by hand, the push rod should never move more than one inch", ck_subitem_name = "Slack Adjuster and Push Rod", item_id = 23, status = 1 },
                        new { sub_item_id = 24, ck_subitem_description = "The spring hanger should be properly mounted and secure", ck_subitem_name = "Spring Hanger", item_id = 24, status = 1 },
                        new { sub_item_id = 25, ck_subitem_description = "Make sure the steering column is properly mounted and secure. It should not be cracked, bent or broken.", ck_subitem_name = "Steering Column", item_id = 25, status = 1 },
                        new { sub_item_id = 26, ck_subitem_description = "Look for abrasions, bulges or cuts on the tread or sidewalls. Tread depth should have a depth no less than 4/32 of an inch. Tires must be properly filled to the manufacturer’s specifications. This can be checked with an air gauge.", ck_subitem_name = "Steer Tire", item_id = 26, status = 1 },
                        new { sub_item_id = 27, ck_subitem_description = "Make sure the tie rod is properly mounted and secure, not cracked, bent or broken.", ck_subitem_name = "Tie Rod", item_id = 27, status = 1 },
                        new { sub_item_id = 28, ck_subitem_description = "Make sure all are accounted for.", ck_subitem_name = "U-Bolts", item_id = 28, status = 1 },
                        new { sub_item_id = 29, ck_subitem_description = "The actual airbag is rubber, so it is important to check for abrasions, bulges, cuts and leaks, in addition to any missing mounting bolts.", ck_subitem_name = "Airbag", item_id = 29, status = 1 },
                        new { sub_item_id = 30, ck_subitem_description = "The axle seal should not be leaking and should be filled to the manufacturer’s specifications", ck_subitem_name = "Axle Seal", item_id = 30, status = 1 },
                        new { sub_item_id = 31, ck_subitem_description = "Make sure to mention the brake chamber is not leaking air.", ck_subitem_name = "Brake Chamber", item_id = 31, status = 1 },
                        new { sub_item_id = 32, ck_subitem_description = "Make sure the brake drum is secured properly. Also look for cracks, bends and breaks.", ck_subitem_name = "Brake Drum", item_id = 32, status = 1 },
                        new { sub_item_id = 33, ck_subitem_description = "Check the brake hose at both ends to make sure it is not leaking air.", ck_subitem_name = "Brake Hose", item_id = 33, status = 1 },
                        new { sub_item_id = 34, ck_subitem_description = "There should be no oil or debris on the brake lining. There should be at least ¼ of an inch of friction material.", ck_subitem_name = "Brake Lining", item_id = 34, status = 1 },
                        new { sub_item_id = 35, ck_subitem_description = "The catwalk and steps should be clear of any loose objects.", ck_subitem_name = "Catwalk and Steps", item_id = 35, status = 1 },
                        new { sub_item_id = 36, ck_subitem_description = "Physically demonstrate that the doors open, close and latch properly. Door seals should not be worn, torn or rotten", ck_subitem_name = "Door and Hinges", item_id = 36, status = 1 },
                        new { sub_item_id = 37, ck_subitem_description = "The drive shaft should not be twisted and the u-joints should be free of any debris.", ck_subitem_name = "Drive Shaft", item_id = 37, status = 1 },
                        new { sub_item_id = 38, ck_subitem_description = "The tread and sidewalls should have no abrasions, bulges or cuts. The tread depth should be no less than 2/32 of an inch. Tires should be properly filled to the manufacturer’s specifications. This can be checked with an air gauge.", ck_subitem_name = "Drive Tire", item_id = 38, status = 1 },
                        new { sub_item_id = 39, ck_subitem_description = "The exhaust system should show no signs of leaks.", ck_subitem_name = "Exhaust System", item_id = 39, status = 1 },
                        new { sub_item_id = 40, ck_subitem_description = "There should be no unauthorized holes or welds. Bundle up the cross members to ensure none are missing.", ck_subitem_name = "Frame and Cross Members", item_id = 40, status = 1 },
                        new { sub_item_id = 41, ck_subitem_description = "Fuel should not be leaking from the tank and the cap should always be on tight", ck_subitem_name = "Fuel Tank", item_id = 41, status = 1 },
                        new { sub_item_id = 42, ck_subitem_description = "Rust trails could indicate loose bolts, while powder residue and racks around the bolts could mean the bolts have been over-tightened.", ck_subitem_name = "Lug Nuts", item_id = 42, status = 1 },
                        new { sub_item_id = 43, ck_subitem_description = "Mirrors should be clean for best visibility.", ck_subitem_name = "Mirrors", item_id = 43, status = 1 },
                        new { sub_item_id = 44, ck_subitem_description = "Make sure the mud flap is secured properly. Also look for cracks, bends and breaks.", ck_subitem_name = "Mud Flap", item_id = 44, status = 1 },
                        new { sub_item_id = 45, ck_subitem_description = "Make sure to mention there should be never be any unauthorized welds.", ck_subitem_name = "Rim", item_id = 45, status = 1 },
                        new { sub_item_id = 46, ck_subitem_description = "The shock absorber should be secure at both ends and not leaking. If it does leak, it will leak in the middle.", ck_subitem_name = "Shock Absorber", item_id = 46, status = 1 },
                        new { sub_item_id = 47, ck_subitem_description = "With the brakes released and pulled by hand, the push rod should not move more than one inch.", ck_subitem_name = "Slack Adjuster and Push Rod", item_id = 47, status = 1 },
                        new { sub_item_id = 48, ck_subitem_description = "If you are equipped with duals, check to see there is proper spacing between the tires and there is nothing stuck.", ck_subitem_name = "Spacing", item_id = 48, status = 1 },
                        new { sub_item_id = 49, ck_subitem_description = "The spring arm should be secure at both ends.", ck_subitem_name = "Spring Arm", item_id = 49, status = 1 },
                        new { sub_item_id = 50, ck_subitem_description = "The spring mount should be secure at both ends.", ck_subitem_name = "Spring Mount", item_id = 50, status = 1 },
                        new { sub_item_id = 51, ck_subitem_description = "Make sure to check and mention that no u-bolts are missing.", ck_subitem_name = "U-Bolts", item_id = 51, status = 1 },
                        new { sub_item_id = 52, ck_subitem_description = "Air lines should be secure at both ends with no abrasions, bulges or cuts. They should not be leaking, dragging or tangled.", ck_subitem_name = "Air Lines", item_id = 52, status = 1 },
                        new { sub_item_id = 53, ck_subitem_description = "Make sure the apron is properly mounted and secure. Look for cracks, bends and breaks.", ck_subitem_name = "Apron", item_id = 53, status = 1 },
                        new { sub_item_id = 54, ck_subitem_description = "Make sure there is enough space between the tractor mudflap and the trailer landing gear so that they don’t hit each other when making a turn.", ck_subitem_name = "Clearance", item_id = 54, status = 1 },
                        new { sub_item_id = 55, ck_subitem_description = "The electric line should be secure at both ends. There should be no abrasions, bulges, cuts or exposed wires.", ck_subitem_name = "Electric Line", item_id = 55, status = 1 },
                        new { sub_item_id = 56, ck_subitem_description = "The gap is not an actual item, however there should be no space between the apron and the skid plate.", ck_subitem_name = "Gap", item_id = 56, status = 1 },
                        new { sub_item_id = 57, ck_subitem_description = "The seals should be in good condition with no cracks, signs of rotting, or leaking air.", ck_subitem_name = "Glad Hands", item_id = 57, status = 1 },
                        new { sub_item_id = 58, ck_subitem_description = "Make sure the king pin is properly mounted and secure. Look for cracks, bends and breaks.", ck_subitem_name = "King Pin", item_id = 58, status = 1 },
                        new { sub_item_id = 59, ck_subitem_description = "You must physically check that the locking jaws is fully locked around the king pin", ck_subitem_name = "Locking Jaws", item_id = 59, status = 1 },
                        new { sub_item_id = 60, ck_subitem_description = "No mounting bolts should be missing.", ck_subitem_name = "Mounting Bolts", item_id = 60, status = 1 },
                        new { sub_item_id = 61, ck_subitem_description = "Make sure the platform is properly mounted and secure. Look for cracks, bends and breaks.", ck_subitem_name = "Platform", item_id = 61, status = 1 },
                        new { sub_item_id = 62, ck_subitem_description = "The release arm should be in the fully locked position.", ck_subitem_name = "Release Arm", item_id = 62, status = 1 },
                        new { sub_item_id = 63, ck_subitem_description = "The skid plate needs to be properly lubed.", ck_subitem_name = "Skid Plate", item_id = 63, status = 1 },
                        new { sub_item_id = 64, ck_subitem_description = "The pin must be in the fully locked position.", ck_subitem_name = "Sliding Fifth Wheel Locking Pin", item_id = 64, status = 1 },
                        new { sub_item_id = 65, ck_subitem_description = "Again make sure the airbag has no abrasions, bulges, cuts or leakings. The airbag should not be missing any mounting bolts.", ck_subitem_name = "Airbag", item_id = 65, status = 1 },
                        new { sub_item_id = 66, ck_subitem_description = "The axle seal should not be leaking and should be filled to the manufacturer’s specifications.", ck_subitem_name = "Axle Seal", item_id = 66, status = 1 },
                        new { sub_item_id = 67, ck_subitem_description = "The brake chamber should be properly mounted so that is does not leak air.", ck_subitem_name = "Brake Chamber", item_id = 67, status = 1 },
                        new { sub_item_id = 68, ck_subitem_description = "The brake drum should be properly mounted and secure.", ck_subitem_name = "Brake Drum", item_id = 68, status = 1 },
                        new { sub_item_id = 69, ck_subitem_description = "The brake hose should be secure at both ends with no abrasions, bulges, cuts or leaks.", ck_subitem_name = "Brake Hose", item_id = 69, status = 1 },
                        new { sub_item_id = 70, ck_subitem_description = "Check for oil or debris on the brake lining. There should be at least ¼ of an inch of friction material.", ck_subitem_name = "Brake Lining", item_id = 70, status = 1 },
                        new { sub_item_id = 71, ck_subitem_description = "There cannot be any missing cross members.", ck_subitem_name = "Frame and Cross Members", item_id = 71, status = 1 },
                        new { sub_item_id = 72, ck_subitem_description = "The header board cannot have any holes or missing rivets.", ck_subitem_name = "Header Board", item_id = 72, status = 1 },
                        new { sub_item_id = 73, ck_subitem_description = "The landing gear must be fully raised and the cradle handle secure.", ck_subitem_name = "Landing Gear", item_id = 73, status = 1 },
                        new { sub_item_id = 74, ck_subitem_description = "Rust trails indicate loose bolts. Powder residue and cracks around the bolt holes could be an indication of over-tightened bolts.", ck_subitem_name = "Lug Nuts", item_id = 74, status = 1 },
                        new { sub_item_id = 75, ck_subitem_description = "The rims cannot have any unauthorized welds.", ck_subitem_name = "Rim", item_id = 75, status = 1 },
                        new { sub_item_id = 76, ck_subitem_description = "The rear door should open, close and latch properly. Door seals should not be worn, torn or dry rotten.", ck_subitem_name = "Rear Door and Hinges", item_id = 76, status = 1 },
                        new { sub_item_id = 77, ck_subitem_description = "The shock absorber should be checked at both ends for leaks.", ck_subitem_name = "Shock Absorber", item_id = 77, status = 1 },
                        new { sub_item_id = 78, ck_subitem_description = "When the brakes are released and pulled by hand, the push rod should not move more than one inch.", ck_subitem_name = "Slack Adjuster and Push Rod", item_id = 78, status = 1 },
                        new { sub_item_id = 79, ck_subitem_description = "Release handle and locking pins should be in the fully locked position.", ck_subitem_name = "Tandem Frame and Release", item_id = 79, status = 1 },
                        new { sub_item_id = 80, ck_subitem_description = "There should be no abrasions, bulges or cuts to the tread or sidewalls. Tread depth should be no less than 2/32 of an inch. The tire should be properly filled to manufacturer’s specifications and checked with an air gauge.", ck_subitem_name = "Trailer Tire", item_id = 80, status = 1 },
                        new { sub_item_id = 81, ck_subitem_description = "Clearance lights, Headlights, High beams, Left turn, Right turn, 4-way flashers.", ck_subitem_name = "Front of the truck", item_id = 81, status = 1 },
                        new { sub_item_id = 82, ck_subitem_description = "Clearance light, Left turn, 4-way flashers.", ck_subitem_name = "Left side of truck", item_id = 82, status = 1 },
                        new { sub_item_id = 83, ck_subitem_description = "Clearance light, Right turn, 4-way flashers.", ck_subitem_name = "Right side of truck", item_id = 82, status = 1 },
                        new { sub_item_id = 84, ck_subitem_description = "Brake lights, Tail lights, Left turn, Right turn, 4-way flashers.", ck_subitem_name = "Rear of the truck", item_id = 83, status = 1 },
                        new { sub_item_id = 85, ck_subitem_description = "Clearance lights.", ck_subitem_name = "Front of trailer", item_id = 84, status = 1 },
                        new { sub_item_id = 86, ck_subitem_description = "Clearance light, Left turn, 4-way flashers.", ck_subitem_name = "Left side of trailer", item_id = 85, status = 1 },
                        new { sub_item_id = 87, ck_subitem_description = "Clearance light, Right turn, 4-way flashers.", ck_subitem_name = "Right side of trailer", item_id = 85, status = 1 },
                        new { sub_item_id = 88, ck_subitem_description = "Clearance lights, Tail lights, Brake lights, Left turn signal, Right turn signal, 4-way flashers.", ck_subitem_name = "Rear of the trailer", item_id = 86, status = 1 },
                        new { sub_item_id = 89, ck_subitem_description = "The seat belt should not be ripped or frayed and should adjust and latch properly.", ck_subitem_name = "Seat Belt", item_id = 87, status = 1 },
                        new { sub_item_id = 90, ck_subitem_description = "Blow both horns to make sure they are working.", ck_subitem_name = "Horns (Air Horn and City Horn)", item_id = 87, status = 1 },
                        new { sub_item_id = 91, ck_subitem_description = "Properly charged and rated, securely mounted, pin in place.", ck_subitem_name = "Fire extinguisher", item_id = 87, status = 1 },
                        new { sub_item_id = 92, ck_subitem_description = "Securely mounted, not BBC, none missing.", ck_subitem_name = "3 Triangles", item_id = 87, status = 1 },
                        new { sub_item_id = 93, ck_subitem_description = "Must have spare fuses or circuit breakers, if applicable.", ck_subitem_name = "Fuses", item_id = 87, status = 1 },
                        new { sub_item_id = 94, ck_subitem_description = "The windshield and mirrors must be clean, with no obstructions and in proper adjustment", ck_subitem_name = "Windshield and Mirrors", item_id = 88, status = 1 },
                        new { sub_item_id = 95, ck_subitem_description = "Demonstrate the wipers and washers are working properly by spraying the windshield.", ck_subitem_name = "Windshield Wipers and Washers", item_id = 89, status = 1 },
                        new { sub_item_id = 96, ck_subitem_description = "Demonstrate both the heater and defroster are working properly.", ck_subitem_name = "Heater and Defroster", item_id = 90, status = 1 },
                        new { sub_item_id = 97, ck_subitem_description = " (Turn exterior lights on) High beams, Right and left turn signals, 4-way flashers.", ck_subitem_name = "Dashboard light indicators", item_id = 91, status = 1 },
                        new { sub_item_id = 98, ck_subitem_description = "Operational, rising to proper operating range, no warning light.", ck_subitem_name = "Oil Gauge", item_id = 92, status = 1 },
                        new { sub_item_id = 99, ck_subitem_description = "Operational, rising to proper operating range, no warning light.", ck_subitem_name = "Temperature Gauge", item_id = 92, status = 1 },
                        new { sub_item_id = 100, ck_subitem_description = "The voltmeter should be charging between 13 and 14 volts.", ck_subitem_name = "Voltmeter", item_id = 92, status = 1 },
                        new { sub_item_id = 101, ck_subitem_description = "Building air to proper operating range.", ck_subitem_name = "Air Gauges", item_id = 92, status = 1 },
                        new { sub_item_id = 102, ck_subitem_description = "When doing the Applied Pressure Test, you will want to build the air pressure to governor cut out. Put the truck in the lowest gear, turn the engine off and immediately turn it back on. Push in the tractor and trailer valves which will then release the parking brakes. Push and hold the brake pedal, allowing the gauges to stabilize. When the gauges have stabilized, announce the Primary and Secondary PSI. Listen for air leaks while doing this.", ck_subitem_name = "Applied Pressure Test", item_id = 93, status = 1 },
                        new { sub_item_id = 103, ck_subitem_description = "Pump down on the brake pedal until the warning light and buzzer comes on. This is typically at or before 60 PSI.", ck_subitem_name = "Warning Light and Buzzer", item_id = 93, status = 1 },
                        new { sub_item_id = 104, ck_subitem_description = "Pump down on the brake pedal until the tractor and trailer protection valves pop out, this will be between 20 and 40 PSI.", ck_subitem_name = "Tractor/Trailer Protection Valve Pop Out", item_id = 93, status = 1 },
                        new { sub_item_id = 105, ck_subitem_description = "Set the trailer brake, release the tractor brake, then tug lightly on the trailer.", ck_subitem_name = "Trailer Parking Brakes", item_id = 94, status = 1 },
                        new { sub_item_id = 106, ck_subitem_description = "Set the tractor brake, release the trailer brake and tug lightly on the trailer.", ck_subitem_name = "Tractor Parking Brakes", item_id = 94, status = 1 },
                        new { sub_item_id = 107, ck_subitem_description = "Release both the tractor and trailer brakes. Drive at idle speed. Apply the service brake to make sure you come to a complete stop and that it doesn’t pull to the left or right when applying the brakes.", ck_subitem_name = "Service Brake Check", item_id = 95, status = 1 });
                });

            // company links to users through CompanyId and to plans through company_plans.
            modelBuilder.Entity("DataLayer.Models.Master.Company.company", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("address")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("varchar")
                        .HasColumnName("address");

                    b.Property<string>("company_email")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_email");

                    b.Property<string>("company_image_Path")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_image_Path");

                    b.Property<string>("company_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<string>("company_phone")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("company_phone");

                    b.Property<string>("company_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("company_refid");

                    // connection_string is capped at 1000 characters.
                    b.Property<string>("connection_string")
                        .HasMaxLength(1000)
                        .HasColumnType("varchar")
                        .HasColumnName("connection_string");

                    b.Property<string>("contact_person_email")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_person_email");

                    b.Property<string>("contact_person_name")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_person_name");

                    b.Property<string>("contact_person_phone")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_person_phone");

                    // created_at is a non-nullable timestamp here, while most tables make it
                    // nullable. A company insert must set it.
                    b.Property<DateTime>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    // created_by is a required int with no foreign key.
                    b.Property<int>("created_by")
                        .HasColumnType("int");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int");

                    // domain_name is required and capped at 50. The subscription tables store
                    // domain_name as nullable with the same cap.
                    b.Property<string>("domain_name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("domain_name");

                    b.Property<string>("password")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("password");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int");

                    b.HasKey("id");

                    b.ToTable("company", (string)null);
                });

            // Course_Category is seeded with four fixed rows.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Course_Category", b =>
                {
                    b.Property<int>("cour_categoryid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("cour_categoryid"));

                    b.Property<string>("category_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("category_name");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.HasKey("cour_categoryid");

                    b.ToTable("Course_Categories", (string)null);

                    // Course category ids 1–4 are fixed seeds. Course_Creation.cour_categoryid
                    // cascades from this table, so deleting a seeded category deletes its courses
                    // and, through them, their quizzes.
                    b.HasData(
                        new { cour_categoryid = 1, category_name = "Food", status = 1 },
                        new { cour_categoryid = 2, category_name = "Sleeping", status = 1 },
                        new { cour_categoryid = 3, category_name = "Healthcare", status = 1 },
                        new { cour_categoryid = 4, category_name = "Service", status = 1 });
                });

            // cour_categoryid and courseadmin_id are indexed for their required foreign keys.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Course_Creation", b =>
                {
                    b.Property<int>("course_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("course_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("course_id"));

                    // Here Is_deleted is non-nullable. Every course must be saved with 0 or 1.
                    b.Property<ulong>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    b.Property<int>("cour_categoryid")
                        .HasColumnType("int")
                        .HasColumnName("cour_categoryid");

                    b.Property<string>("course_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("course_name");

                    b.Property<string>("course_refid")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("course_refid");

                    b.Property<string>("course_video")
                        .HasColumnType("longtext")
                        .HasColumnName("course_video");

                    b.Property<int>("courseadmin_id")
                        .HasColumnType("int")
                        .HasColumnName("courseadmin_id");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("course_id");

                    b.HasIndex("cour_categoryid");

                    b.HasIndex("courseadmin_id");

                    b.ToTable("Course_Creations", (string)null);
                });

            // Course_Type is seeded with two fixed rows.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Course_Type", b =>
                {
                    b.Property<int>("cour_typeid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("cour_typeid"));

                    b.Property<int>("status")
                        .HasColumnType("int");

                    b.Property<string>("type_name")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("cour_typeid");

                    b.ToTable("Course_Types", (string)null);

                    // The type ids 1 and 2 are seeded. Courseadmin.cour_type is a plain int with
                    // no foreign key to this table, so it relies on these numbers staying stable.
                    b.HasData(
                        new { cour_typeid = 1, status = 1, type_name = "Course" },
                        new { cour_typeid = 2, status = 1, type_name = "Product" });
                });

            // Courseadmin owns courses, products and quizzes, all of which are deleted with it.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Courseadmin", b =>
                {
                    b.Property<int>("courseadmin_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("courseadmin_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("courseadmin_id"));

                    b.Property<string>("address")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("address");

                    // The fee columns use decimal(10,2), which holds at most 99,999,999.99. A
                    // larger value is rejected or clipped by MySQL depending on its SQL mode.
                    b.Property<decimal?>("buyer_fee")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("buyer_fee");

                    b.Property<string>("company_logo")
                        .HasMaxLength(1000)
                        .HasColumnType("varchar")
                        .HasColumnName("company_logo");

                    b.Property<string>("contact_personemail")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_personemail");

                    b.Property<string>("contact_personname")
                        .IsRequired()
                        .HasMaxLength(150)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_personname");

                    b.Property<string>("contact_personphone")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_personphone");

                    b.Property<string>("cour_companyname")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("cour_companyname");

                    b.Property<int>("cour_type")
                        .HasColumnType("int")
                        .HasColumnName("cour_type");

                    // With HasMaxLength(5000), the bare "varchar" type becomes varchar(5000). That
                    // is near MySQL's row size limit when combined with the other wide columns.
                    b.Property<string>("course_description")
                        .HasMaxLength(5000)
                        .HasColumnType("varchar")
                        .HasColumnName("course_description");

                    b.Property<decimal?>("course_fee")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("course_fee");

                    b.Property<string>("courseadmin_refid")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("courseadmin_refid");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    // DateOnly maps to the date type, with no time or time zone stored.
                    b.Property<DateOnly?>("dateofbirth")
                        .HasColumnType("date")
                        .HasColumnName("dateofbirth");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<string>("forgot_password_otp")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("forgot_password_otp");

                    b.Property<DateTime?>("otp_expiration")
                        .HasColumnType("timestamp")
                        .HasColumnName("otp_expiration");

                    b.Property<string>("password_hash")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("password_hash");

                    b.Property<string>("profile_Image")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("profile_Image");

                    b.Property<string>("profile_signature")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("profile_signature");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<string>("stripe_ConnectedAccountId")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("stripe_ConnectedAccountId");

                    // subscription_fee is non-nullable, while buyer_fee and course_fee above are
                    // nullable. Every courseadmin row needs a subscription_fee value, with 0 as
                    // the floor if none applies.
                    b.Property<decimal>("subscription_fee")
                        .HasColumnType("decimal(10,2)")
                        .HasColumnName("subscription_fee");

                    b.Property<ulong?>("term_condition")
                        .HasColumnType("bit")
                        .HasColumnName("term_condition");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("courseadmin_id");

                    b.ToTable("courseadmin", (string)null);
                });

            // Payment_Keylive has no relationships, and all of its columns are optional longtext.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Payment_Keylive", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("client_keylive")
                        .HasColumnType("longtext");

                    b.Property<string>("client_keytest")
                        .HasColumnType("longtext");

                    b.Property<string>("stripe_keylive")
                        .HasColumnType("longtext");

                    b.Property<string>("stripe_keytest")
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("payment_Keylives", (string)null);
                });

            // Inspection_Master links one user, one vehicle and an optional trip for each
            // inspection.
            modelBuilder.Entity("DataLayer.Models.Master.Inspection_Driver.Inspection_Master", b =>
                {
                    b.Property<int>("Inspec_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Inspec_Id"));

                    b.Property<ulong?>("breakdown_status")
                        .HasColumnType("bit")
                        .HasColumnName("breakdown_status");

                    // ck_json is free longtext with no structure enforced by the database. Any
                    // shape it has is kept by the code that writes it.
                    b.Property<string>("ck_json")
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<DateTime?>("inspection_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("inspection_date");

                    b.Property<string>("inspection_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("inspection_refid");

                    b.Property<int?>("inspection_status")
                        .HasColumnType("int")
                        .HasColumnName("inspection_status");

                    b.Property<int?>("trip_id")
                        .HasColumnType("int")
                        .HasColumnName("trip_id");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.Property<int>("user_id")
                        .HasColumnType("int")
                        .HasColumnName("user_id");

                    b.Property<int>("vc_id")
                        .HasColumnType("int")
                        .HasColumnName("vc_id");

                    b.Property<int?>("vehicleonroad_status")
                        .HasColumnType("int")
                        .HasColumnName("vehicleonroad_status");

                    b.HasKey("Inspec_Id");

                    // trip_id, user_id and vc_id each get an index because each is a foreign key.
                    // MySQL needs an index on a foreign key column and makes one if none is
                    // declared.
                    b.HasIndex("trip_id");

                    b.HasIndex("user_id");

                    b.HasIndex("vc_id");

                    b.ToTable("Inspection_Masters", (string)null);
                });

            // Amount_Type is seeded with fixed ids for discount types.
            modelBuilder.Entity("DataLayer.Models.Master.Plans.Amount_Type", b =>
                {
                    b.Property<int>("amounttype_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("amounttype_id"));

                    b.Property<string>("amounttype_name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("varchar")
                        .HasColumnName("amounttype_name");

                    b.Property<int>("amounttype_status")
                        .HasColumnType("int")
                        .HasColumnName("amounttype_status");

                    b.HasKey("amounttype_id");

                    b.ToTable("Amount_Types", (string)null);

                    // Ids 1 and 2 are seeded. discount_type on the plan tables is a plain int?
                    // with no foreign key here, so it depends on these ids staying fixed.
                    b.HasData(
                        new { amounttype_id = 1, amounttype_name = "Flat", amounttype_status = 1 },
                        new { amounttype_id = 2, amounttype_name = "Percentage", amounttype_status = 1 });
                });

            // Fleetdriver_Marketsubscription has no foreign keys, and user_id is a plain int.
            modelBuilder.Entity("DataLayer.Models.Master.Plans.Fleetdriver_Marketsubscription", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("company_name")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<string>("domain_name")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("domain_name");

                    b.Property<DateTime?>("expired_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("expired_date");

                    // decimal(18,2) keeps two fraction digits, so 12.345 is stored as 12.35 or
                    // 12.34 depending on MySQL rounding. Amounts should be rounded before saving.
                    b.Property<decimal>("fees")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("fees");

                    b.Property<ulong?>("market_subscribed")
                        .HasColumnType("bit")
                        .HasColumnName("market_subscribed");

                    b.Property<string>("payment_json_response")
                        .HasColumnType("longtext")
                        .HasColumnName("payment_json_response");

                    b.Property<string>("plan_name")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("plan_name");

                    // plan_type is an int with no lookup table. Its values are defined in code.
                    b.Property<int>("plan_type")
                        .HasColumnType("int")
                        .HasColumnName("plan_type");

                    b.Property<string>("ref_id")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("ref_id");

                    // Here status is a string of up to 100 characters, unlike the int status used
                    // in most other tables.
                    b.Property<string>("status")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("status");

                    b.Property<DateTime?>("subscribed_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("subscribed_date");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int>("user_id")
                        .HasColumnType("int")
                        .HasColumnName("user_id");

                    b.HasKey("id");

                    b.ToTable("Fleetdriver_Marketsubscriptions", (string)null);
                });

            // OwnerDriver_Plans links a user to a sub-plan and requires both dates.
            modelBuilder.Entity("DataLayer.Models.Master.Plans.OwnerDriver_Plans", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    // expired_date and subscribed_date are non-nullable timestamps, so every plan
                    // row needs both set within the timestamp range.
                    b.Property<DateTime>("expired_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("expired_date");

                    b.Property<int>("opdriver_id")
                        .HasColumnType("int")
                        .HasColumnName("opdriver_id");

                    b.Property<int>("subplan_id")
                        .HasColumnType("int")
                        .HasColumnName("subplan_id");

                    b.Property<int>("subplan_typeid")
                        .HasColumnType("int")
                        .HasColumnName("subplan_typeid");

                    b.Property<DateTime>("subscribed_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("subscribed_date");

                    b.HasKey("id");

                    b.HasIndex("opdriver_id");

                    b.HasIndex("subplan_id");

                    b.ToTable("OwnerDriver_SubscriptionPlans", (string)null);
                });

            // company_plans is the join table between companies and pricing plans, holding the
            // subscribed counts and dates.
            modelBuilder.Entity("DataLayer.Models.Master.Plans.company_plans", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<int>("company_id")
                        .HasColumnType("int")
                        .HasColumnName("company_id");

                    // drivers, fleet_manager, service_manager and vehicle are nullable counts.
                    // Null and 0 are distinct values to the database.
                    b.Property<int?>("drivers")
                        .HasColumnType("int")
                        .HasColumnName("drivers");

                    // This is non-nullable like subscribed_date, so a company plan cannot be
                    // stored without an expiry.
                    b.Property<DateTime>("expired_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("expired_date");

                    b.Property<int?>("fleet_manager")
                        .HasColumnType("int")
                        .HasColumnName("fleet_manager");

                    b.Property<int>("plan_id")
                        .HasColumnType("int")
                        .HasColumnName("plan_id");

                    b.Property<int>("plan_type")
                        .HasColumnType("int")
                        .HasColumnName("plan_type");

                    b.Property<int?>("service_manager")
                        .HasColumnType("int")
                        .HasColumnName("service_manager");

                    b.Property<DateTime>("subscribed_date")
                        .HasColumnType("timestamp")
                        .HasColumnName("subscribed_date");

                    b.Property<int?>("vehicle")
                        .HasColumnType("int")
                        .HasColumnName("vehicle");

                    b.HasKey("id");

                    b.HasIndex("company_id");

                    b.HasIndex("plan_id");

                    b.ToTable("company_plans", (string)null);
                });

            // pricing_plans is protected from deletion while company_plans rows use it.
            modelBuilder.Entity("DataLayer.Models.Master.Plans.pricing_plans", b =>
                {
                    b.Property<int>("plan_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("plan_id"));

                    // Is_deleted is ulong? (bit). Null, 0 and 1 are three separate states, and a
                    // filter on = 0 does not match null rows.
                    b.Property<ulong?>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    // The CLR type is decimal? but IsRequired makes the column NOT NULL. Saving a
                    // null amount_month fails at the database rather than in the model.
                    b.Property<decimal?>("amount_month")
                        .IsRequired()
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("amount_month");

                    b.Property<decimal?>("amount_year")
                        .IsRequired()
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("amount_year");

                    // best_priceplan is a non-nullable bit, so every plan needs an explicit 0 or
                    // 1.
                    b.Property<ulong>("best_priceplan")
                        .HasColumnType("bit")
                        .HasColumnName("best_priceplan");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    // currency is required and holds up to 10 characters.
                    b.Property<string>("currency")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("varchar(10)")
                        .HasColumnName("currency");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<decimal?>("discount_amount")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("discount_amount");

                    b.Property<int?>("discount_for")
                        .HasColumnType("int")
                        .HasColumnName("discount_for");

                    b.Property<int?>("discount_type")
                        .HasColumnType("int")
                        .HasColumnName("discount_type");

                    b.Property<int?>("drivers")
                        .HasColumnType("int")
                        .HasColumnName("drivers");

                    b.Property<int?>("fleet_manager")
                        .HasColumnType("int")
                        .HasColumnName("fleet_manager");

                    b.Property<ulong>("is_recurring")
                        .HasColumnType("bit")
                        .HasColumnName("is_recurring");

                    // HasMaxLength(1000) sits beside an explicit longtext type, so the database
                    // column is longtext and does not enforce the 1000 limit. Any check on that
                    // length must happen in code.
                    b.Property<string>("plan_availablefeature")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("longtext")
                        .HasColumnName("plan_availablefeature");

                    b.Property<string>("plan_description")
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)")
                        .HasColumnName("plan_description");

                    b.Property<string>("plan_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)")
                        .HasColumnName("plan_name");

                    // As with the available features, the 1000 limit is model metadata only,
                    // because the column type is longtext.
                    b.Property<string>("plan_notavailablefeature")
                        .HasMaxLength(1000)
                        .HasColumnType("longtext")
                        .HasColumnName("plan_notavailablefeature");

                    b.Property<int?>("service_manager")
                        .HasColumnType("int")
                        .HasColumnName("service_manager");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.Property<int?>("vehicle")
                        .HasColumnType("int")
                        .HasColumnName("vehicle");

                    b.HasKey("plan_id");

                    b.ToTable("pricing_plans", (string)null);
                });

            // Product_Catagory is seeded with four fixed rows, spelled as in the table name.
            modelBuilder.Entity("DataLayer.Models.Master.Product_.Product_Catagory", b =>
                {
                    b.Property<int>("prod_typeid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("prod_typeid"));

                    b.Property<string>("prod_type")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("status")
                        .HasColumnType("int");

                    b.HasKey("prod_typeid");

                    b.ToTable("Product_Catagories", (string)null);

                    // Product categories use the same four names and ids as the course categories.
                    // Product_Creation.prod_categoryid has no foreign key to this table.
                    b.HasData(
                        new { prod_typeid = 1, prod_type = "Food", status = 1 },
                        new { prod_typeid = 2, prod_type = "Sleeping", status = 1 },
                        new { prod_typeid = 3, prod_type = "Healthcare", status = 1 },
                        new { prod_typeid = 4, prod_type = "Service", status = 1 });
                });

            // Product_Creation rows are deleted when their course admin is deleted.
            modelBuilder.Entity("DataLayer.Models.Master.Product_.Product_Creation", b =>
                {
                    b.Property<int>("prod_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("prod_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("prod_id"));

                    b.Property<ulong?>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    b.Property<string>("contact_address")
                        .HasMaxLength(1000)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_address");

                    b.Property<string>("contact_email")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_email");

                    b.Property<string>("contact_number")
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("contact_number");

                    b.Property<int>("courseadmin_id")
                        .HasColumnType("int")
                        .HasColumnName("courseadmin_id");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<int>("prod_categoryid")
                        .HasColumnType("int")
                        .HasColumnName("prod_categoryid");

                    b.Property<string>("prod_refid")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("prod_refid");

                    b.Property<string>("prod_title")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("prod_title");

                    b.Property<string>("product_desc")
                        .HasColumnType("longtext")
                        .HasColumnName("product_desc");

                    b.Property<string>("product_image")
                        .HasColumnType("longtext")
                        .HasColumnName("product_image");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("prod_id");

                    b.HasIndex("courseadmin_id");

                    b.ToTable("Product_Creations", (string)null);
                });

            // Quiz_Category requires a course and is removed with it.
            modelBuilder.Entity("DataLayer.Models.Master.Quiz_.Quiz_Category", b =>
                {
                    b.Property<int>("quiz_typeid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("quiz_typeid"));

                    b.Property<int>("course_id")
                        .HasColumnType("int");

                    b.Property<int>("status")
                        .HasColumnType("int");

                    b.HasKey("quiz_typeid");

                    b.HasIndex("course_id");

                    b.ToTable("Quiz_Categories", (string)null);
                });

            // Quiz_Creation rows are removed when their course or their course admin is deleted.
            modelBuilder.Entity("DataLayer.Models.Master.Quiz_.Quiz_Creation", b =>
                {
                    b.Property<int>("quiz_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("quiz_id");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("quiz_id"));

                    b.Property<ulong?>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    b.Property<int>("course_id")
                        .HasColumnType("int")
                        .HasColumnName("course_id");

                    b.Property<int>("courseadmin_id")
                        .HasColumnType("int")
                        .HasColumnName("courseadmin_id");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<int>("quiz_categoryid")
                        .HasColumnType("int")
                        .HasColumnName("quiz_categoryid");

                    b.Property<string>("quiz_desc")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("varchar")
                        .HasColumnName("quiz_desc");

                    // quiz_questions is required longtext, so an empty string is accepted but null
                    // is not.
                    b.Property<string>("quiz_questions")
                        .IsRequired()
                        .HasColumnType("longtext")
                        .HasColumnName("quiz_questions");

                    b.Property<string>("quiz_refid")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("quiz_refid");

                    b.Property<string>("quiz_title")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("quiz_title");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("quiz_id");

                    b.HasIndex("course_id");

                    b.HasIndex("courseadmin_id");

                    b.ToTable("Quiz_Creations", (string)null);
                });

            // This subscription table is unlinked: price_planid is not a foreign key.
            modelBuilder.Entity("DataLayer.Models.Master.Subscription_table.CompanyRegistration_Subscription", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("company_email")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("company_email");

                    b.Property<string>("company_name")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<ulong?>("company_subscribed")
                        .HasColumnType("bit")
                        .HasColumnName("company_subscribed");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<string>("domain_name")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("domain_name");

                    b.Property<decimal>("fees")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("fees");

                    b.Property<string>("payment_json_response")
                        .HasColumnType("longtext")
                        .HasColumnName("payment_json_response");

                    b.Property<int>("price_planid")
                        .HasColumnType("int")
                        .HasColumnName("price_planid");

                    b.Property<int>("price_plantype")
                        .HasColumnType("int")
                        .HasColumnName("price_plantype");

                    b.Property<string>("ref_id")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("ref_id");

                    b.Property<string>("status")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<string>("user_email")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("user_email");

                    b.Property<string>("user_firstname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_firstname");

                    b.Property<string>("user_lastname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_lastname");

                    b.HasKey("id");

                    b.ToTable("CompanyRegistration_Subscription", (string)null);
                });

            // Marketplace_Subscription has no foreign keys, so sub_planid and user_id are
            // unchecked.
            modelBuilder.Entity("DataLayer.Models.Master.Subscription_table.Marketplace_Subscription", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("company_name")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<string>("domain_name")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("domain_name");

                    b.Property<decimal>("fees")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("fees");

                    b.Property<ulong?>("market_subscribed")
                        .HasColumnType("bit")
                        .HasColumnName("market_subscribed");

                    b.Property<string>("payment_json_response")
                        .HasColumnType("longtext")
                        .HasColumnName("payment_json_response");

                    b.Property<string>("ref_id")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("ref_id");

                    b.Property<string>("status")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("status");

                    b.Property<int>("sub_planid")
                        .HasColumnType("int")
                        .HasColumnName("sub_planid");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<string>("user_email")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("user_email");

                    b.Property<string>("user_firstname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_firstname");

                    b.Property<int>("user_id")
                        .HasColumnType("int")
                        .HasColumnName("user_id");

                    b.Property<string>("user_lastname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_lastname");

                    b.HasKey("id");

                    b.ToTable("Marketplace_Subscriptions", (string)null);
                });

            // OwnRegistration_Subscription is unlinked, like the other subscription tables.
            modelBuilder.Entity("DataLayer.Models.Master.Subscription_table.OwnRegistration_Subscription", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("company_name")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<ulong?>("course_subscribed")
                        .HasColumnType("bit")
                        .HasColumnName("course_subscribed");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<string>("domain_name")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("domain_name");

                    b.Property<decimal>("fees")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("fees");

                    b.Property<ulong?>("marketplace_subscribed")
                        .HasColumnType("bit")
                        .HasColumnName("marketplace_subscribed");

                    b.Property<string>("payment_json_response")
                        .HasColumnType("longtext")
                        .HasColumnName("payment_json_response");

                    b.Property<string>("ref_id")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("ref_id");

                    b.Property<string>("status")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("status");

                    b.Property<int>("sub_planid")
                        .HasColumnType("int")
                        .HasColumnName("sub_planid");

                    b.Property<int>("sub_plantype")
                        .HasColumnType("int")
                        .HasColumnName("sub_plantype");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<string>("user_email")
                        .HasMaxLength(300)
                        .HasColumnType("varchar")
                        .HasColumnName("user_email");

                    b.Property<string>("user_firstname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_firstname");

                    b.Property<string>("user_lastname")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("user_lastname");

                    b.Property<string>("user_phone")
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("user_phone");

                    b.HasKey("id");

                    b.ToTable("OwnRegistration_Subscriptions", (string)null);
                });

            // superadmins has no relationships, and created_at is required.
            modelBuilder.Entity("DataLayer.Models.Master.Super_admin.superadmins", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("country")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int>("created_by")
                        .HasColumnType("int");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int");

                    b.Property<string>("email")
                        .HasColumnType("longtext");

                    b.Property<string>("forgot_password_otp")
                        .HasColumnType("longtext");

                    b.Property<string>("name")
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("otp_expiration")
                        .HasColumnType("datetime(6)");

                    // password is required longtext.
                    b.Property<string>("password")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("phone_number")
                        .HasColumnType("longtext");

                    b.Property<string>("profile_url")
                        .HasColumnType("longtext");

                    // reset_password_otp is required, so inserts must supply a value even before
                    // any reset.
                    b.Property<string>("reset_password_otp")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("two_factor_otp")
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int");

                    // zipcode is a required int, so leading zeros are lost and every superadmin
                    // needs a value.
                    b.Property<int>("zipcode")
                        .HasColumnType("int");

                    b.HasKey("id");

                    b.ToTable("superadmin", (string)null);
                });

            // Trip_Master belongs to one user and one vehicle.
            modelBuilder.Entity("DataLayer.Models.Master.Trip_Driver.Trip_Master", b =>
                {
                    b.Property<int>("trip_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("trip_id"));

                    b.Property<ulong?>("breakdown_status")
                        .HasColumnType("bit")
                        .HasColumnName("breakdown_status");

                    b.Property<ulong?>("continue_trip")
                        .HasColumnType("bit")
                        .HasColumnName("continue_trip");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<DateOnly?>("drivertrip_end")
                        .HasColumnType("date")
                        .HasColumnName("drivertrip_end");

                    b.Property<DateOnly?>("drivertrip_start")
                        .HasColumnType("date")
                        .HasColumnName("drivertrip_start");

                    b.Property<ulong?>("drivertripends_terms")
                        .HasColumnType("bit")
                        .HasColumnName("drivertripends_terms");

                    b.Property<int?>("inspection_status")
                        .HasColumnType("int")
                        .HasColumnName("inspection_status");

                    b.Property<ulong?>("overcomments_terms")
                        .HasColumnType("bit")
                        .HasColumnName("overcomments_terms");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<string>("trip_description")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("trip_description");

                    b.Property<DateOnly?>("trip_end")
                        .HasColumnType("date")
                        .HasColumnName("trip_end");

                    b.Property<string>("trip_name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("trip_name");

                    b.Property<string>("trip_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("trip_refid");

                    b.Property<DateOnly?>("trip_start")
                        .HasColumnType("date")
                        .HasColumnName("trip_start");

                    b.Property<int?>("trip_status")
                        .HasColumnType("int")
                        .HasColumnName("trip_status");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.Property<int>("user_id")
                        .HasColumnType("int")
                        .HasColumnName("user_id");

                    b.Property<int>("vc_id")
                        .HasColumnType("int")
                        .HasColumnName("vc_id");

                    b.HasKey("trip_id");

                    b.HasIndex("user_id");

                    b.HasIndex("vc_id");

                    b.ToTable("Trip_Masters", (string)null);
                });

            // tutorial has no relationships.
            modelBuilder.Entity("DataLayer.Models.Master.Tutorial.tutorial", b =>
                {
                    b.Property<int>("tutorial_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("tutorial_id"));

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int");

                    // description has an explicit varchar(255) type with no HasMaxLength, so the
                    // model does not know its length but the database caps it at 255.
                    b.Property<string>("description")
                        .HasColumnType("varchar(255)")
                        .HasColumnName("description");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<string>("title")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)")
                        .HasColumnName("title");

                    b.Property<string>("tutorial_refid")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("tutorial_refid");

                    // tutorial_video is required and capped at 255 by its column type. Longer
                    // paths are rejected.
                    b.Property<string>("tutorial_video")
                        .IsRequired()
                        .HasColumnType("varchar(255)")
                        .HasColumnName("tutorial_video");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int");

                    b.HasKey("tutorial_id");

                    b.ToTable("tutorials", (string)null);
                });

            // CaraiUser_Creation is the user table for drivers and managers. Trips, inspections,
            // vehicles, service managers and owner-driver plans point to it.
            modelBuilder.Entity("DataLayer.Models.Master.User_Master.CaraiUser_Creation", b =>
                {
                    b.Property<int>("user_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("user_id"));

                    b.Property<ulong?>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    b.Property<string>("address1")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("address1");

                    b.Property<string>("address2")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("address2");

                    b.Property<string>("city")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("city");

                    b.Property<string>("company_address")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_address");

                    b.Property<string>("company_name")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateOnly?>("dateofbirth")
                        .HasColumnType("date")
                        .HasColumnName("dateofbirth");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<string>("device_type")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("device_type");

                    b.Property<string>("driving_licenceno")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("driving_licenceno");

                    b.Property<string>("email")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("email");

                    // fcm_device_token holds up to 1000 characters.
                    b.Property<string>("fcm_device_token")
                        .HasMaxLength(1000)
                        .HasColumnType("varchar")
                        .HasColumnName("fcm_device_token");

                    b.Property<string>("firstname")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("firstname");

                    b.Property<string>("forgot_password_otp")
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("forgot_password_otp");

                    b.Property<string>("lastname")
                        .HasMaxLength(60)
                        .HasColumnType("varchar")
                        .HasColumnName("lastname");

                    b.Property<DateTime?>("otp_expiration")
                        .HasColumnType("timestamp")
                        .HasColumnName("otp_expiration");

                    b.Property<string>("password_hash")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("password_hash");

                    b.Property<string>("phone")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("phone");

                    b.Property<string>("profile_Image")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("profile_Image");

                    // roles is an int here, unlike the string Roles on ApplicationUser.
                    b.Property<int>("roles")
                        .HasColumnType("int")
                        .HasColumnName("roles");

                    b.Property<string>("state")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("state");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.Property<string>("user_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("user_refid");

                    // zipcode is an int, so leading zeros are not kept: 01234 is stored as 1234.
                    b.Property<int?>("zipcode")
                        .HasColumnType("int")
                        .HasColumnName("zipcode");

                    b.HasKey("user_id");

                    b.ToTable("CaraiUser_Creations", (string)null);
                });

            // Service_OpManager keeps an optional link to a CaraiUser_Creation row.
            modelBuilder.Entity("DataLayer.Models.Master.User_Master.Service_OpManager", b =>
                {
                    b.Property<int>("service_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("service_id"));

                    b.Property<string>("Servicemanager_email")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("Servicemanager_email");

                    b.Property<string>("Servicemanager_name")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("Servicemanager_name");

                    b.Property<string>("Servicemanager_phone")
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("Servicemanager_phone");

                    b.Property<int?>("carai_userid")
                        .HasColumnType("int")
                        .HasColumnName("carai_userid");

                    b.Property<string>("company_address1")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_address1");

                    b.Property<string>("company_address2")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("company_address2");

                    b.Property<string>("company_city")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("company_city");

                    b.Property<string>("company_name")
                        .HasMaxLength(200)
                        .HasColumnType("varchar")
                        .HasColumnName("company_name");

                    b.Property<string>("company_state")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("company_state");

                    // company_zipcode is also an int and non-nullable, and it drops leading zeros
                    // the same way.
                    b.Property<int>("company_zipcode")
                        .HasColumnType("int")
                        .HasColumnName("company_zipcode");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<string>("service_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("service_refid");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("service_id");

                    b.HasIndex("carai_userid");

                    b.ToTable("Service_OpManagers", (string)null);
                });

            // vehicle_types is seeded with eight rows.
            modelBuilder.Entity("DataLayer.Models.Master.Vehicle.vehicle_type", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("varchar")
                        .HasColumnName("description");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<string>("type_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("type_name");

                    b.HasKey("id");

                    b.ToTable("vehicle_types", (string)null);

                    // The seeded vehicle types have fixed ids 1–8, and
                    // Vehicle_CreationCarai.vehicle_typeid may hold these numbers. Changing an id
                    // would strand rows that use it, since no foreign key guards it.
                    b.HasData(
                        new { id = 1, description = "Tanker Tanker", status = 1, type_name = "Tanker" },
                        new { id = 2, description = "Dry van Dry van Dry van", status = 1, type_name = "Dry van" },
                        new { id = 3, description = "Dump truck Dump truck", status = 1, type_name = "Dump truck" },
                        new { id = 4, description = "Box truck Box truck", status = 1, type_name = "Box truck" },
                        new { id = 5, description = "Flatbed truck Flatbed truck", status = 1, type_name = "Flatbed truck" },
                        new { id = 6, description = "Articulated trucks Articulated trucks", status = 1, type_name = "Articulated trucks" },
                        new { id = 7, description = "Reefer Reefer", status = 1, type_name = "Reefer" },
                        new { id = 8, description = "Cement Mixer Cement Mixer", status = 1, type_name = "Cement Mixer" });
                });

            // Vehicle_CreationCarai is referred to by trips and inspections, both of which require
            // it.
            modelBuilder.Entity("DataLayer.Models.Master.Vehicle_Master.Vehicle_CreationCarai", b =>
                {
                    b.Property<int>("vc_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("vc_id"));

                    b.Property<int?>("carai_userid")
                        .HasColumnType("int")
                        .HasColumnName("carai_userid");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    // fueltype is a plain int? with no lookup table in this model. Its meaning
                    // lives in code.
                    b.Property<int?>("fueltype")
                        .HasColumnType("int")
                        .HasColumnName("fueltype");

                    b.Property<ulong?>("isonrepair_progress")
                        .HasColumnType("bit")
                        .HasColumnName("isonrepair_progress");

                    // license_plate is required and capped at 20.
                    b.Property<string>("license_plate")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("license_plate");

                    b.Property<string>("make")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("make");

                    b.Property<string>("model")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("varchar")
                        .HasColumnName("model");

                    b.Property<ulong?>("outofservice")
                        .HasColumnType("bit")
                        .HasColumnName("outofservice");

                    b.Property<string>("trailer_number")
                        .HasMaxLength(20)
                        .HasColumnType("varchar")
                        .HasColumnName("trailer_number");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.Property<string>("vc_refid")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("vc_refid");

                    b.Property<string>("vehicle_description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("varchar")
                        .HasColumnName("vehicle_description");

                    b.Property<string>("vehicle_image")
                        .HasMaxLength(255)
                        .HasColumnType("varchar")
                        .HasColumnName("vehicle_image");

                    b.Property<string>("vehicle_name")
                        .HasMaxLength(100)
                        .HasColumnType("varchar")
                        .HasColumnName("vehicle_name");

                    // vehicle_typeid has no relationship to vehicle_types in this model, so no
                    // foreign key is created. Ids 1–8 exist in the seed, but the database does not
                    // check the value.
                    b.Property<int>("vehicle_typeid")
                        .HasColumnType("int")
                        .HasColumnName("vehicle_typeid");

                    // vin_number is capped at 17 characters and is required. Longer input is
                    // rejected, and shorter input is accepted as it stands.
                    b.Property<string>("vin_number")
                        .IsRequired()
                        .HasMaxLength(17)
                        .HasColumnType("varchar")
                        .HasColumnName("vin_number");

                    // year is an int here, while Truck_Details.Year is a required longtext. The
                    // two vehicle tables store years in different forms.
                    b.Property<int>("year")
                        .HasColumnType("int")
                        .HasColumnName("year");

                    b.HasKey("vc_id");

                    b.HasIndex("carai_userid");

                    b.ToTable("Vehicle_CreationCarais", (string)null);
                });

            // Subscriptionsubplan_OwnDriver holds the owner-driver plan definitions that
            // OwnerDriver_Plans refers to.
            modelBuilder.Entity("DataLayer.Models.Master.subplans.Subscriptionsubplan_OwnDriver", b =>
                {
                    b.Property<int>("sub_id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("sub_id"));

                    b.Property<ulong>("Is_Marketplace")
                        .HasColumnType("bit")
                        .HasColumnName("Is_Marketplace");

                    b.Property<ulong?>("Is_deleted")
                        .HasColumnType("bit")
                        .HasColumnName("Is_deleted");

                    // This is the same pattern as pricing_plans: decimal? in code, NOT NULL in the
                    // database because of IsRequired.
                    b.Property<decimal?>("amount_month")
                        .IsRequired()
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("amount_month");

                    b.Property<decimal?>("amount_year")
                        .IsRequired()
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("amount_year");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("created_at");

                    b.Property<int?>("created_by")
                        .HasColumnType("int")
                        .HasColumnName("created_by");

                    b.Property<string>("currency")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("varchar(10)")
                        .HasColumnName("currency");

                    b.Property<DateTime?>("deleted_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("deleted_at");

                    b.Property<int?>("deleted_by")
                        .HasColumnType("int")
                        .HasColumnName("deleted_by");

                    b.Property<decimal?>("discount_amount")
                        .HasColumnType("decimal(18,2)")
                        .HasColumnName("discount_amount");

                    b.Property<int?>("discount_for")
                        .HasColumnType("int")
                        .HasColumnName("discount_for");

                    b.Property<int?>("discount_type")
                        .HasColumnType("int")
                        .HasColumnName("discount_type");

                    b.Property<ulong>("is_recurring")
                        .HasColumnType("bit")
                        .HasColumnName("is_recurring");

                    b.Property<int>("status")
                        .HasColumnType("int")
                        .HasColumnName("status");

                    b.Property<string>("subplan_availablefeature")
                        .IsRequired()
                        .HasColumnType("longtext")
                        .HasColumnName("subplan_availablefeature");

                    b.Property<string>("subplan_description")
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)")
                        .HasColumnName("subplan_description");

                    b.Property<string>("subplan_name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("varchar(255)")
                        .HasColumnName("subplan_name");

                    b.Property<string>("subplan_notavailablefeature")
                        .HasColumnType("longtext")
                        .HasColumnName("subplan_notavailablefeature");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("timestamp")
                        .HasColumnName("updated_at");

                    b.Property<int?>("updated_by")
                        .HasColumnType("int")
                        .HasColumnName("updated_by");

                    b.HasKey("sub_id");

                    b.ToTable("Subscriptionsubplan_OwnDrivers", (string)null);
                });

            // QuizSubmission holds plain ids with no foreign keys, so rows remain after a quiz or
            // user is deleted.
            modelBuilder.Entity("DataLayer.Models.Request.Quiz_Request.QuizSubmission", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("Badge")
                        .HasColumnType("longtext");

                    b.Property<string>("Quiz_Submission_Status")
                        .HasColumnType("longtext");

                    // With no precision set, the provider uses decimal(65,30), MySQL's widest
                    // decimal. Declaring a precision later would make the tooling emit an ALTER
                    // COLUMN for this field.
                    b.Property<decimal>("Quiz_Submission_mark")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("company_name")
                        .HasColumnType("longtext");

                    b.Property<int>("courseadmin_id")
                        .HasColumnType("int");

                    b.Property<int>("quiz_id")
                        .HasColumnType("int");

                    // quiz_submission_json is required, while the other text fields in this table
                    // are optional.
                    b.Property<string>("quiz_submission_json")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("user_id")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.ToTable("Quiz_Submissions", (string)null);
                });

            // Subscription_System has no relationships, and user_id and course_admin_id are not
            // checked against any table.
            modelBuilder.Entity("DataLayer.Models.Request.Subscriber.Subscription_System", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<int>("course_admin_id")
                        .HasColumnType("int");

                    b.Property<bool?>("course_subscribed")
                        .HasColumnType("tinyint(1)");

                    b.Property<DateTime?>("created_at")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("domain_name")
                        .HasColumnType("longtext");

                    // This also uses the default decimal(65,30), unlike the decimal(18,2) used for
                    // fees in the other subscription tables. Copying values between them can round
                    // to two places.
                    b.Property<decimal>("fees")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("payment_json_response")
                        .HasColumnType("longtext");

                    b.Property<string>("ref_id")
                        .HasColumnType("longtext");

                    b.Property<int?>("status")
                        .HasColumnType("int");

                    b.Property<DateTime?>("updated_at")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("user_email")
                        .HasColumnType("longtext");

                    b.Property<string>("user_firstname")
                        .HasColumnType("longtext");

                    b.Property<int>("user_id")
                        .HasColumnType("int");

                    b.Property<string>("user_lastname")
                        .HasColumnType("longtext");

                    b.Property<string>("user_refid")
                        .HasColumnType("longtext");

                    b.HasKey("id");

                    b.ToTable("Subscription_Systems", (string)null);
                });

            // Truck_Details is owned by an ApplicationUser and removed with it.
            modelBuilder.Entity("DataLayer.Models.Truck.Truck_Details", b =>
                {
                    b.Property<int>("Truck_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Truck_Id"));

                    // Created_By is a string here, not an int user id as in the Master tables.
                    b.Property<string>("Created_By")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime>("Created_On")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("License_Plate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Model")
                        .IsRequired()
                        .HasColumnType("longtext");

                    // OdoMeter is an int, with a maximum of 2,147,483,647.
                    b.Property<int>("OdoMeter")
                        .HasColumnType("int");

                    b.Property<string>("Truck_Image_Path")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<bool>("Truck_Status")
                        .HasColumnType("tinyint(1)");

                    b.Property<int>("UserId")
                        .HasColumnType("int");

                    b.Property<string>("Vin_Number")
                        .IsRequired()
                        .HasColumnType("longtext");

                    // Year is stored as required text, not a number.
                    b.Property<string>("Year")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Truck_Id");

                    b.HasIndex("UserId");

                    b.ToTable("Truck_Details", (string)null);
                });

            // These are the Identity roles, stored in the IdentityRole table with string keys.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    // The key is a string with no value generation, so every role needs an id
                    // supplied by the caller or the seed. Unlike the other tables, nothing
                    // auto-increments here.
                    b.Property<string>("Id")
                        .HasColumnType("varchar(255)");

                    b.Property<string>("ConcurrencyStamp")
                        .HasColumnType("longtext");

                    b.Property<string>("Name")
                        .HasColumnType("longtext");

                    b.Property<string>("NormalizedName")
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("IdentityRole", (string)null);

                    // The role ids are strings ("1" to "4"), because IdentityRole keys are
                    // varchar(255) here. NormalizedName holds the upper-case form that Identity
                    // compares against, so a rename must change both columns together.
                    b.HasData(
                        new { Id = "1", Name = "Admin", NormalizedName = "ADMIN" },
                        new { Id = "2", Name = "User", NormalizedName = "USER" },
                        new { Id = "3", Name = "ServiceCenter", NormalizedName = "SERVICECENTER" },
                        new { Id = "4", Name = "FleetManager", NormalizedName = "FLEETMANAGER" });
                });

            modelBuilder.Entity("DataLayer.Models.Authentication.User.ApplicationUser", b =>
                {
                    // CompanyId is nullable and no delete behaviour is set, so an ApplicationUser
                    // may have no company. This link has no cascade into users.
                    b.HasOne("DataLayer.Models.Master.Company.company", "Company")
                        .WithMany()
                        .HasForeignKey("CompanyId");

                    b.Navigation("Company");
                });

            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Items", b =>
                {
                    // Deleting a Checklist_Master removes its Checklist_Items. Those cascade in
                    // turn to Checklist_Sub_Items and Checklist_Transaction.
                    b.HasOne("DataLayer.Models.CheckList.Checklist_Master", "ChecklistMaster")
                        .WithMany()
                        .HasForeignKey("Chk_Master_Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ChecklistMaster");
                });

            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Sub_Items", b =>
                {
                    // Sub-items require a parent item and go with it.
                    b.HasOne("DataLayer.Models.CheckList.Checklist_Items", "Checklist_Items")
                        .WithMany()
                        .HasForeignKey("Chk_Items_Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Checklist_Items");
                });

            modelBuilder.Entity("DataLayer.Models.CheckList.Checklist_Transaction", b =>
                {
                    b.HasOne("DataLayer.Models.CheckList.Checklist_Items", "Checklist_Items")
                        .WithMany()
                        .HasForeignKey("Chk_Items_Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DataLayer.Models.CheckList.Checklist_Master", "Checklist_Master")
                        .WithMany()
                        .HasForeignKey("Chk_Master_Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Chk_Subitems_Id, Chk_Items_Id and Chk_Master_Id each cascade on their own,
                    // yet sub-items already cascade from items and items from masters. Deleting
                    // one master therefore reaches a transaction row along three chains, and a new
                    // cascading path into this table widens that set.
                    b.HasOne("DataLayer.Models.CheckList.Checklist_Sub_Items", "Checklist_Sub_Items")
                        .WithMany()
                        .HasForeignKey("Chk_Subitems_Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // A checklist transaction requires a truck, and deleting the truck removes its
                    // transactions.
                    b.HasOne("DataLayer.Models.Truck.Truck_Details", "Truck")
                        .WithMany()
                        .HasForeignKey("TruckId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Checklist_Transaction reaches ApplicationUser directly, and also through
                    // Truck_Details, which is tied to ApplicationUser by its own cascade. Deleting
                    // a user therefore reaches the same transaction rows along two cascade paths.
                    // Keep that in mind before adding another cascade that leads into this table.
                    b.HasOne("DataLayer.Models.Authentication.User.ApplicationUser", "ApplicationUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ApplicationUser");

                    b.Navigation("Checklist_Items");

                    b.Navigation("Checklist_Master");

                    b.Navigation("Checklist_Sub_Items");

                    b.Navigation("Truck");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_item", b =>
                {
                    // WithMany("items") pairs this link with the collection navigation declared on
                    // ck_master further down. Renaming either side means changing both, or the
                    // tooling will see a new relationship.
                    b.HasOne("DataLayer.Models.Master.Checklist.ck_master", "Ck_Master")
                        .WithMany("items")
                        .HasForeignKey("ck_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ck_Master");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_subitem", b =>
                {
                    // WithMany("subitem") pairs with the navigation declared on ck_item near the
                    // end of this method. Deleting an item also deletes its sub-items, and
                    // deleting a master cascades through items down to sub-items.
                    b.HasOne("DataLayer.Models.Master.Checklist.ck_item", "Ck_Item")
                        .WithMany("subitem")
                        .HasForeignKey("item_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ck_Item");
                });

            // Deleting a category or a course admin removes their courses. Quiz_Category and
            // Quiz_Creation cascade from Course_Creation in turn, so the delete continues down to
            // quizzes.
            modelBuilder.Entity("DataLayer.Models.Master.Course_Admin.Course_Creation", b =>
                {
                    b.HasOne("DataLayer.Models.Master.Course_Admin.Course_Category", "Course_Category")
                        .WithMany()
                        .HasForeignKey("cour_categoryid")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DataLayer.Models.Master.Course_Admin.Courseadmin", "courseadmin")
                        .WithMany()
                        .HasForeignKey("courseadmin_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course_Category");

                    b.Navigation("courseadmin");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Inspection_Driver.Inspection_Master", b =>
                {
                    // trip_id has no IsRequired and no OnDelete, so it is an optional foreign key.
                    // Inspections can exist without a trip, and the delete rule falls to the
                    // provider's default for optional links, not to Cascade.
                    b.HasOne("DataLayer.Models.Master.Trip_Driver.Trip_Master", "trip_Creation")
                        .WithMany()
                        .HasForeignKey("trip_id");

                    // An inspection must belong to a CaraiUser_Creation row and to a vehicle.
                    // Deleting either one removes its inspections. Trip_Master also cascades from
                    // the same user and the same vehicle, so a user delete reaches inspections
                    // both directly and through trips.
                    b.HasOne("DataLayer.Models.Master.User_Master.CaraiUser_Creation", "User")
                        .WithMany()
                        .HasForeignKey("user_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DataLayer.Models.Master.Vehicle_Master.Vehicle_CreationCarai", "Vehicle_Creation")
                        .WithMany()
                        .HasForeignKey("vc_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");

                    b.Navigation("Vehicle_Creation");

                    b.Navigation("trip_Creation");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Plans.OwnerDriver_Plans", b =>
                {
                    // Deleting a CaraiUser_Creation row or a subscription sub-plan removes the
                    // owner-driver plan rows that use it.
                    b.HasOne("DataLayer.Models.Master.User_Master.CaraiUser_Creation", "CaraiUser_Creation")
                        .WithMany()
                        .HasForeignKey("opdriver_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DataLayer.Models.Master.subplans.Subscriptionsubplan_OwnDriver", "plans")
                        .WithMany()
                        .HasForeignKey("subplan_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CaraiUser_Creation");

                    b.Navigation("plans");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Plans.company_plans", b =>
                {
                    // Deleting a company cascades to its company_plans rows. Because of the
                    // Restrict rule on plan_id below, the plan rows themselves stay untouched when
                    // this happens.
                    b.HasOne("DataLayer.Models.Master.Company.company", "company")
                        .WithMany("CompanyPlans")
                        .HasForeignKey("company_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is the only relationship in the snapshot that uses Restrict. A pricing
                    // plan that any company_plans row still points to cannot be deleted; that row
                    // must be removed or repointed first. Changing this to Cascade would let
                    // deleting a plan silently remove every company's subscription to it.
                    b.HasOne("DataLayer.Models.Master.Plans.pricing_plans", "plans")
                        .WithMany()
                        .HasForeignKey("plan_id")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.Navigation("company");

                    b.Navigation("plans");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Product_.Product_Creation", b =>
                {
                    // Products belong to a course admin and are deleted with it. prod_categoryid
                    // is not linked, so deleting a product category does not touch products.
                    b.HasOne("DataLayer.Models.Master.Course_Admin.Courseadmin", "courseadmin")
                        .WithMany()
                        .HasForeignKey("courseadmin_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("courseadmin");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Quiz_.Quiz_Category", b =>
                {
                    b.HasOne("DataLayer.Models.Master.Course_Admin.Course_Creation", "Course_Creation")
                        .WithMany()
                        .HasForeignKey("course_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course_Creation");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Quiz_.Quiz_Creation", b =>
                {
                    b.HasOne("DataLayer.Models.Master.Course_Admin.Course_Creation", "Course_")
                        .WithMany()
                        .HasForeignKey("course_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Quiz_Creation cascades from Courseadmin directly and also through
                    // Course_Creation, giving two delete paths from one admin to the same quiz
                    // rows.
                    b.HasOne("DataLayer.Models.Master.Course_Admin.Courseadmin", "courseadmin")
                        .WithMany()
                        .HasForeignKey("courseadmin_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Course_");

                    b.Navigation("courseadmin");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Trip_Driver.Trip_Master", b =>
                {
                    // A trip requires both a user and a vehicle, and deleting either removes the
                    // trip. Inspections that pointed at that trip have their own required links to
                    // the same user and vehicle.
                    b.HasOne("DataLayer.Models.Master.User_Master.CaraiUser_Creation", "User")
                        .WithMany()
                        .HasForeignKey("user_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("DataLayer.Models.Master.Vehicle_Master.Vehicle_CreationCarai", "Vehicle_Creation")
                        .WithMany()
                        .HasForeignKey("vc_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("User");

                    b.Navigation("Vehicle_Creation");
                });

            modelBuilder.Entity("DataLayer.Models.Master.User_Master.Service_OpManager", b =>
                {
                    // carai_userid is nullable with no delete rule set, so a service manager can
                    // exist without a linked user. Deleting the user does not cascade here.
                    b.HasOne("DataLayer.Models.Master.User_Master.CaraiUser_Creation", "CaraiUser_Creation")
                        .WithMany()
                        .HasForeignKey("carai_userid");

                    b.Navigation("CaraiUser_Creation");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Vehicle_Master.Vehicle_CreationCarai", b =>
                {
                    // The vehicle's owner link is optional: carai_userid is int? and no OnDelete
                    // is set. Trips and inspections, however, require a vehicle and cascade from
                    // it.
                    b.HasOne("DataLayer.Models.Master.User_Master.CaraiUser_Creation", "CaraiUser_Creation")
                        .WithMany()
                        .HasForeignKey("carai_userid");

                    b.Navigation("CaraiUser_Creation");
                });

            modelBuilder.Entity("DataLayer.Models.Truck.Truck_Details", b =>
                {
                    // Trucks require an ApplicationUser and are removed with that user, which then
                    // cascades on to their checklist transactions.
                    b.HasOne("DataLayer.Models.Authentication.User.ApplicationUser", "ApplicationUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ApplicationUser");
                });

            // The inverse navigations are declared in separate blocks because the tooling writes
            // every relationship before any collection navigation. The names here must match the
            // WithMany arguments above.
            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_item", b =>
                {
                    b.Navigation("subitem");
                });

            modelBuilder.Entity("DataLayer.Models.Master.Checklist.ck_master", b =>
                {
                    b.Navigation("items");
                });

            // CompanyPlans is the inverse of the company_plans.company link. A rename must be made
            // on both sides together.
            modelBuilder.Entity("DataLayer.Models.Master.Company.company", b =>
                {
                    b.Navigation("CompanyPlans");
                });
#pragma warning restore 612, 618
        }
    }
}
