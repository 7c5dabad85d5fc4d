/*
 * Reverts an Entity Framework Core migration by dropping a fixed list of tables, one DropTable
 * call each, run in the order written. Nothing is checked or skipped, so reverting permanently
 * removes every listed table together with all of its rows. Ordering matters because a database
 * refuses to drop a table while a foreign key in another table still points at it.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Controller.Migrations
{
    /// <inheritdoc />
    public partial class newtable : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dependent tables are dropped first. For example, if ck_subitems held a foreign key
            // to ck_items, it has to be dropped here, before ck_items further down, or the
            // database rejects that later drop while the reference still exists.
            migrationBuilder.DropTable(
                name: "Amount_Types");

            migrationBuilder.DropTable(
                name: "checklist_mas_transaction");

            migrationBuilder.DropTable(
                name: "ck_subitems");

            migrationBuilder.DropTable(
                name: "company_plans");

            migrationBuilder.DropTable(
                name: "CompanyRegistration_Subscription");

            migrationBuilder.DropTable(
                name: "Course_Types");

            migrationBuilder.DropTable(
                name: "Fleetdriver_Marketsubscriptions");

            migrationBuilder.DropTable(
                name: "IdentityRole");

            migrationBuilder.DropTable(
                name: "Inspection_Masters");

            migrationBuilder.DropTable(
                name: "Marketplace_Subscriptions");

            migrationBuilder.DropTable(
                name: "Notification_Creations_Master");

            migrationBuilder.DropTable(
                name: "OwnerDriver_SubscriptionPlans");

            migrationBuilder.DropTable(
                name: "OwnRegistration_Subscriptions");

            migrationBuilder.DropTable(
                name: "payment_Keylives");

            migrationBuilder.DropTable(
                name: "Product_Catagories");

            migrationBuilder.DropTable(
                name: "Product_Creations");

            migrationBuilder.DropTable(
                name: "Quiz_Categories");

            migrationBuilder.DropTable(
                name: "Quiz_Creations");

            migrationBuilder.DropTable(
                name: "Quiz_Submissions");

            migrationBuilder.DropTable(
                name: "Service_OpManagers");

            migrationBuilder.DropTable(
                name: "Subscription_Systems");

            migrationBuilder.DropTable(
                name: "superadmin");

            migrationBuilder.DropTable(
                name: "tutorials");

            migrationBuilder.DropTable(
                name: "vehicle_types");

            // From here the list reaches tables that earlier drops could still have referenced.
            // Moving any call above this point can break the revert partway through.
            migrationBuilder.DropTable(
                name: "Checklist_Subitems");

            migrationBuilder.DropTable(
                name: "Truck_Details");

            migrationBuilder.DropTable(
                name: "ck_items");

            migrationBuilder.DropTable(
                name: "pricing_plans");

            migrationBuilder.DropTable(
                name: "Trip_Masters");

            migrationBuilder.DropTable(
                name: "Subscriptionsubplan_OwnDrivers");

            migrationBuilder.DropTable(
                name: "Course_Creations");

            migrationBuilder.DropTable(
                name: "Checklist_Items");

            // ApplicationUser is dropped late, so any earlier-dropped table that refers to users
            // is already gone.
            migrationBuilder.DropTable(
                name: "ApplicationUser");

            migrationBuilder.DropTable(
                name: "ck_masters");

            migrationBuilder.DropTable(
                name: "Vehicle_CreationCarais");

            migrationBuilder.DropTable(
                name: "Course_Categories");

            migrationBuilder.DropTable(
                name: "courseadmin");

            migrationBuilder.DropTable(
                name: "Checklist_Master");

            migrationBuilder.DropTable(
                name: "company");

            // CaraiUser_Creations is dropped last. A new table that references it needs its drop
            // placed above this call.
            migrationBuilder.DropTable(
                name: "CaraiUser_Creations");
        }
    }
}
