/*
 * Configures the Entity Framework Core model for the application's tables alongside the ASP.NET
 * Core Identity schema inherited from the base context. Each entity set is mapped to a named
 * table, and Item gets a unique composite index. The string dictionaries on Item and Item_Deleted
 * are stored as compact JSON text, with a value comparer so that edits inside a tracked dictionary
 * are seen by the change tracker.
 */
using DorveBex.Common.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DorveBex.Common.Data
{
    public class AvmDbContext : IdentityDbContext
    {
        public AvmDbContext(DbContextOptions<AvmDbContext> options) : base(options)
        {
        }
                                      

        public DbSet<Item> Items { get; set; }
        public DbSet<Item_Deleted> Items_Deleted { get; set; }
        public DbSet<GalrarelAlarm> GalrarelAlarms { get; set; }
        public DbSet<GalrarelEvent> GalrarelEvents { get; set; }
        public DbSet<ItemType> ItemTypes { get; set; }
        public DbSet<GalrarelServer> GalrarelServers { get; set; }
        public DbSet<ConfigurationField> ConfigurationFields { get; set; }
        

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Runs first so the Identity tables from IdentityDbContext are configured before the
            // custom mappings below are added.
            base.OnModelCreating(modelBuilder);
            // Shared by both dictionary conversions below; non-indented output keeps each stored
            // JSON value on one compact line.
            var options = new JsonSerializerOptions
            {
                WriteIndented = false,
                PropertyNameCaseInsensitive = true
            };

            // No two Items may share the same CameraId and Name pair, so the database rejects a
            // duplicate insert or update.
            modelBuilder.Entity<Item>()
                .HasIndex(e => new { e.CameraId, e.Name }).IsUnique();

            modelBuilder.Entity<Item>().ToTable("Items")
                .Property(e => e.Properties)
                .HasConversion(v => JsonSerializer.Serialize(v, options),
                    v => JsonSerializer.Deserialize<Dictionary<string, string>>(v, options))
                .Metadata.SetValueComparer(new ValueComparer<Dictionary<string, string>>(
                    (c1, c2) => c1.SequenceEqual(c2),
                    c => c.Aggregate(0,
                        (a, v) => HashCode.Combine(a, v.Key.GetHashCode(), v.Value.GetHashCode())),
                    c => c.ToDictionary(kv => kv.Key, kv => kv.Value)));

            // Same JSON storage and comparer as for Items, repeated for the Item_Deleted entity.
            modelBuilder.Entity<Item_Deleted>().ToTable("Items_Deleted")
                .Property(e => e.Properties)
                .HasConversion(v => JsonSerializer.Serialize(v, options),
                    v => JsonSerializer.Deserialize<Dictionary<string, string>>(v, options))
                .Metadata.SetValueComparer(new ValueComparer<Dictionary<string, string>>(
                    (c1, c2) => c1.SequenceEqual(c2),
                    c => c.Aggregate(0,
                        (a, v) => HashCode.Combine(a, v.Key.GetHashCode(), v.Value.GetHashCode())),
                    c => c.ToDictionary(kv => kv.Key, kv => kv.Value)));

            // The remaining entities only get an explicit table name; their columns follow EF Core
            // conventions.
            modelBuilder.Entity<GalrarelAlarm>().ToTable("GalrarelAlarms");

            modelBuilder.Entity<GalrarelEvent>().ToTable("GalrarelEvents");

            modelBuilder.Entity<ItemType>().ToTable("ItemTypes");

            modelBuilder.Entity<GalrarelServer>().ToTable("GalrarelServers");

            modelBuilder.Entity<ConfigurationField>().ToTable("ConfigurationFields");
        }
    }
}
