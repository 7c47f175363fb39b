/*
 * Entity Framework DbContext for the club database: the base constructor binds it to the
 * EverDBEntities connection string, and each DbSet property gives callers a set of one entity type
 * to query and save. OnModelCreating ends by throwing, so the model cannot be built by Code First
 * from this class.
 */
namespace EvriMex.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;
    public class EverDBEntities : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework look the string up in the application config and
        /// throw if no entry by that name exists.
        /// </summary>
        public EverDBEntities()
            : base("name=EverDBEntities")
        {
        }

        public DbSet<Match> Matches { get; set; }
        public DbSet<Player> Players { get; set; }
        public DbSet<Team> Teams { get; set; }
        public DbSet<Match_Scorer> Match_Scorer { get; set; }
        public DbSet<Match_Defender> Match_Defender { get; set; }
        public DbSet<News> News { get; set; }
        public DbSet<Fund> Funds { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Match>()
                .HasOptional(j => new { j.Players, j.Match_Scorer, j.Match_Defender })
                .WithMany()
                .WillCascadeOnDelete(true);

            modelBuilder.Entity<Player>()
                .HasOptional(j => new { j.Matches, j.Match_Scorer, j.Funds, j.News, j.Match_Defender })
                .WithMany()
                .WillCascadeOnDelete(true);

            modelBuilder.Entity<Fund>()
                .HasOptional(j => new { j.Players})
                .WithMany()
                .WillCascadeOnDelete(true);

            base.OnModelCreating(modelBuilder);
            throw new UnintentionalCodeFirstException();
        }
    }
}
