/*
 * Ties Entity Framework migrations to MelviliaDatabaseContext; these settings apply to every migration
 * run.
 */
using System.Data.Entity.Migrations;

namespace SelleVex.MelviliaDatabase.Migrations
{
  internal sealed class Configuration : DbMigrationsConfiguration<MelviliaDatabaseContext>
  {
    public Configuration()
    {
      // Automatic changes that would lose data still fail, because
      // AutomaticMigrationDataLossAllowed keeps its false default.
      AutomaticMigrationsEnabled = true;
    }

    protected override void Seed(MelviliaDatabaseContext context)
    {
    }
  }
}
