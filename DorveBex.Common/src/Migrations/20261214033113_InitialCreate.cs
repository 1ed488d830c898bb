/*
 * Builds the starting SQL Server schema for AvmDbContext: the ASP.NET Core Identity tables for
 * users, roles, claims, external logins, role membership and tokens, plus application tables for
 * configuration pairs, Galrarel servers, alarms and events, items, deleted items and item types.
 * Up creates the tables that reference nothing first, then the Identity child tables whose foreign
 * keys point at AspNetRoles and AspNetUsers, and adds indexes last, since each step needs the
 * earlier tables to exist. Down drops children before the principals they reference. EF Core
 * stores the migration id in its history table and applies this only to a database that lacks it.
 */
using System;
using DorveBex.Common.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DorveBex.Common.Migrations
{
    [DbContext(typeof(AvmDbContext))]
    [Migration("20261214033113_InitialCreate")]
    partial class InitialCreate
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Role ids are strings capped at nvarchar(450), which keeps them at 900 bytes so they
            // can serve as a key column; every RoleId column below uses the same type so its
            // foreign key matches this one.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is the key, so two roles may share a Name; uniqueness of roles is
                    // enforced only on NormalizedName by RoleNameIndex further down.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Holds one row per user, with no foreign keys of its own, so it must exist before the
            // claims, logins, roles and tokens tables that point at it. The Normalized columns are
            // what the lookup indexes cover; the plain UserName and Email are kept as entered.
            // LockoutEnd is nullable, and AccessFailedCount is a plain counter with no default
            // beyond what the application writes.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    PasswordHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SecurityStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "bit", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "bit", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The string Id is the only key here; a second row with the same user name is
                    // rejected by UserNameIndex, not by this key.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // A simple key and value store whose Id is an identity column starting at 1 and
            // stepping by 1. Key is nvarchar(max) and cannot be an index key column on SQL Server,
            // so nothing in this schema keeps two rows from sharing one Key; a lookup by Key may
            // meet several rows.
            migrationBuilder.CreateTable(
                name: "ConfigurationFields",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Key = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Rows are told apart only by the generated Id.
                    table.PrimaryKey("PK_ConfigurationFields", x => x.Id);
                });

            // ServerId is a required int, but no foreign key ties it to GalrarelServers, so the
            // database accepts any number here and a server row can be deleted while alarms still
            // name it. GalrarelId is kept as free text, nullable.
            migrationBuilder.CreateTable(
                name: "GalrarelAlarms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ServerId = table.Column<int>(type: "int", nullable: false),
                    GalrarelId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Only the identity Id is keyed; the same GalrarelId may appear more than
                    // once.
                    table.PrimaryKey("PK_GalrarelAlarms", x => x.Id);
                });

            // Timestamp is required and stored as datetime2 with no time zone, so the moment it
            // stands for depends on how the application fills it. The originating server and event
            // ids are strings with no foreign key to GalrarelServers, which lets events be kept
            // for servers that are no longer listed.
            migrationBuilder.CreateTable(
                name: "GalrarelEvents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AnalyticEventName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Activity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    OriginatingServerId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OriginatingServerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OriginatingEventId = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // The identity Id is the only key, so repeated events from one source are
                    // separate rows.
                    table.PrimaryKey("PK_GalrarelEvents", x => x.Id);
                });

            // Port is a required int, so a row always has one; IP, User and Password are nullable
            // text with no length limit or uniqueness, so the same address can be listed twice.
            migrationBuilder.CreateTable(
                name: "GalrarelServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IP = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Port = table.Column<int>(type: "int", nullable: false),
                    User = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Other tables refer to these rows only through plain int columns, never
                    // through a declared foreign key.
                    table.PrimaryKey("PK_GalrarelServers", x => x.Id);
                });

            // Items is the main table. Guid and MapItemGuid are required but not unique or
            // indexed. ServerId, ParentId and AssociatedAlarmId are plain ints with no foreign
            // keys, so the item tree and its links are kept only by the application; ParentId is
            // required, so a top-level item still needs some number there. CameraId and Name are
            // nvarchar(450), not max, because they form the unique index at the end of Up. The
            // bool flags are all required.
            migrationBuilder.CreateTable(
                name: "Items",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CustomId = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MapItemGuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ServerId = table.Column<int>(type: "int", nullable: false),
                    CameraId = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    AssociatedAlarmId = table.Column<int>(type: "int", nullable: true),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CustomKind = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ArmOnPartialArm = table.Column<bool>(type: "bit", nullable: false),
                    ArmDelaySeconds = table.Column<int>(type: "int", nullable: false),
                    ActivityType = table.Column<int>(type: "int", nullable: false),
                    Enabled = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Alarmed = table.Column<bool>(type: "bit", nullable: false),
                    Armed = table.Column<bool>(type: "bit", nullable: false),
                    Prearmed = table.Column<bool>(type: "bit", nullable: false),
                    PartialArmed = table.Column<bool>(type: "bit", nullable: false),
                    Inhibited = table.Column<bool>(type: "bit", nullable: false),
                    Isolated = table.Column<bool>(type: "bit", nullable: false),
                    AlarmConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    UpdatedInMap = table.Column<bool>(type: "bit", nullable: false),
                    Properties = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // The identity Id, not Guid or CustomId, is the primary key.
                    table.PrimaryKey("PK_Items", x => x.Id);
                });

            // Mirrors Items except that it has no CustomId or Enabled column, and its CameraId and
            // Name are nvarchar(max) with no unique index, so several deleted rows may share a
            // camera and name. Its Id is its own identity, independent of Items.Id.
            migrationBuilder.CreateTable(
                name: "Items_Deleted",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MapItemGuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ServerId = table.Column<int>(type: "int", nullable: false),
                    CameraId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AssociatedAlarmId = table.Column<int>(type: "int", nullable: true),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CustomKind = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ArmOnPartialArm = table.Column<bool>(type: "bit", nullable: false),
                    ArmDelaySeconds = table.Column<int>(type: "int", nullable: false),
                    ActivityType = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Alarmed = table.Column<bool>(type: "bit", nullable: false),
                    Armed = table.Column<bool>(type: "bit", nullable: false),
                    Prearmed = table.Column<bool>(type: "bit", nullable: false),
                    PartialArmed = table.Column<bool>(type: "bit", nullable: false),
                    Inhibited = table.Column<bool>(type: "bit", nullable: false),
                    Isolated = table.Column<bool>(type: "bit", nullable: false),
                    AlarmConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    UpdatedInMap = table.Column<bool>(type: "bit", nullable: false),
                    Properties = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Keyed only by its own identity, so the same Guid can appear here more than
                    // once.
                    table.PrimaryKey("PK_Items_Deleted", x => x.Id);
                });

            // Pairs a text Code with a required MapGuid; neither column is unique, so two rows may
            // carry the same Code.
            migrationBuilder.CreateTable(
                name: "ItemTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MapGuid = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // Only the identity Id is keyed.
                    table.PrimaryKey("PK_ItemTypes", x => x.Id);
                });

            // Created after AspNetRoles because its foreign key needs that table. RoleId is
            // required and has the same nvarchar(450) type as AspNetRoles.Id.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Each claim row has its own identity key, so one role may hold the same claim
                    // type and value twice.
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Deleting a role deletes all of its claim rows with it, so no claim is left
                    // pointing at a missing role.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape as the role claims, but bound to AspNetUsers through a required UserId.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // An identity key per claim; duplicate claims for one user are not blocked.
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Deleting a user removes every claim row of that user in the same statement.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Has no identity column; a row is found by the provider name and the key that
            // provider issued.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The pair LoginProvider and ProviderKey is unique, so one external account
                    // can be linked to only one user; a second link with the same pair fails.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Deleting a user removes that user's external login links.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table between users and roles, with no column of its own beyond the two ids.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    RoleId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key on UserId then RoleId lets a user hold each role once;
                    // adding the same role again is rejected.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role drops every membership in it.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user drops every role membership of that user; with the rule
                    // above, a membership row never outlives either side.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds named token values per user and login provider; Name is part of the key, so it
            // is capped at nvarchar(450) like the other key columns.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // One value per user, provider and token name: writing a token that already
                    // exists must update the row, since a second insert fails.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    // Deleting a user removes all of that user's tokens.
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Speeds up finding claims by role and the cascade deletes that run when a role is
            // removed.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique only among rows whose NormalizedName is not null. Without the filter SQL
            // Server treats nulls as equal and would allow only one role with no normalized name;
            // with it, any number may have null, while two roles normalized to the same text are
            // refused.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true,
                filter: "[NormalizedName] IS NOT NULL");

            // Speeds up reading a user's claims and cascade deletes on user removal.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            // The key of AspNetUserLogins begins with LoginProvider, so finding all logins of one
            // user needs this separate index on UserId.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // The key of AspNetUserRoles begins with UserId, so listing the users in one role
            // needs this index on RoleId.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Not unique: two users may share the same normalized email, and a lookup by email can
            // return more than one row.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // Unique among non-null values, for the same reason as RoleNameIndex: two users whose
            // names normalize alike are refused, while users with a null normalized name are not
            // limited.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true,
                filter: "[NormalizedUserName] IS NOT NULL");

            // The pair CameraId and Name must be unique among rows where both are set. Two items
            // with camera C1 and name Door cannot both exist, but two items with a null CameraId
            // and name Door can, because the filter leaves them out of the index. nvarchar(max)
            // columns cannot be index keys, which is why both columns are nvarchar(450) in Items.
            migrationBuilder.CreateIndex(
                name: "IX_Items_CameraId_Name",
                table: "Items",
                columns: new[] { "CameraId", "Name" },
                unique: true,
                filter: "[CameraId] IS NOT NULL AND [Name] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The five Identity child tables go first, since SQL Server refuses to drop
            // AspNetRoles or AspNetUsers while a foreign key still points at them. Every drop also
            // discards all rows of that table.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            // The application tables declare no foreign keys, so their order among themselves does
            // not matter.
            migrationBuilder.DropTable(
                name: "ConfigurationFields");

            migrationBuilder.DropTable(
                name: "GalrarelAlarms");

            migrationBuilder.DropTable(
                name: "GalrarelEvents");

            migrationBuilder.DropTable(
                name: "GalrarelServers");

            migrationBuilder.DropTable(
                name: "Items");

            migrationBuilder.DropTable(
                name: "Items_Deleted");

            migrationBuilder.DropTable(
                name: "ItemTypes");

            // The principal tables are dropped last, once no table references them.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");
        }
    }
}
