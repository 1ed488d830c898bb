using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DorveBex.Common.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
    }
}
