using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DeployServer.Data;

namespace ModelSnapshots
{
    [DbContext(typeof(ApplicationDbContext))]
    internal class ApplicationModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder b)
        {
#pragma warning disable 612, 618
            b.HasAnnotation("5YUy0mnoGPR6NEZ67Sqo", "3.1.6")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            b.Entity("DeployServer.Data.ApplicationRole", bd =>
                {
                    bd.Property<string>("Id")
                        .HasColumnType("nvarchar(450)");

                    bd.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken(true)
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("Name")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.Property<string>("NormalizedName")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.HasKey("Id");

                    bd.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("RoleNameIndex")
                        .HasFilter("[NormalizedName] IS NOT NULL");

                    bd.ToTable("AspNetRoles");
                });

            b.Entity("DeployServer.Data.ApplicationUser", bd =>
                {
                    bd.Property<string>("Id")
                        .HasColumnType("nvarchar(450)");

                    bd.Property<int>("AccessFailedCount")
                        .HasColumnType("int");

                    bd.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken(true)
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("Email")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.Property<bool>("EmailConfirmed")
                        .HasColumnType("bit");

                    bd.Property<bool>("LockoutEnabled")
                        .HasColumnType("bit");

                    bd.Property<DateTimeOffset?>("LockoutEnd")
                        .HasColumnType("datetimeoffset");

                    bd.Property<string>("NormalizedEmail")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.Property<string>("NormalizedUserName")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.Property<string>("PasswordHash")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("PhoneNumber")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<bool>("PhoneNumberConfirmed")
                        .HasColumnType("bit");

                    bd.Property<string>("SecurityStamp")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<bool>("TwoFactorEnabled")
                        .HasColumnType("bit");

                    bd.Property<string>("UserName")
                        .HasColumnType("nvarchar(max)")
                        .HasMaxLength(256);

                    bd.HasKey("Id");

                    bd.HasIndex("NormalizedEmail")
                        .HasName("EmailIndex");

                    bd.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasName("UserNameIndex")
                        .HasFilter("[NormalizedUserName] IS NOT NULL");

                    bd.ToTable("AspNetUsers");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", bd =>
                {
                    bd.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    bd.Property<string>("ClaimType")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("ClaimValue")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("RoleId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    bd.HasKey("Id");

                    bd.HasIndex("RoleId");

                    bd.ToTable("AspNetRoleClaims");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", bd =>
                {
                    bd.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    bd.Property<string>("ClaimType")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("ClaimValue")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    bd.HasKey("Id");

                    bd.HasIndex("UserId");

                    bd.ToTable("AspNetUserClaims");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", bd =>
                {
                    bd.Property<string>("LoginProvider")
                        .HasColumnType("nvarchar(450)")
                        .HasMaxLength(128);

                    bd.Property<string>("ProviderKey")
                        .HasColumnType("nvarchar(450)")
                        .HasMaxLength(128);

                    bd.Property<string>("ProviderDisplayName")
                        .HasColumnType("nvarchar(max)");

                    bd.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    bd.HasKey("LoginProvider", "ProviderKey");

                    bd.HasIndex("UserId");

                    bd.ToTable("AspNetUserLogins");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", bd =>
                {
                    bd.Property<string>("UserId")
                        .HasColumnType("nvarchar(450)");

                    bd.Property<string>("RoleId")
                        .HasColumnType("nvarchar(450)");

                    bd.HasKey("UserId", "RoleId");

                    bd.HasIndex("RoleId");

                    bd.ToTable("AspNetUserRoles");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", bd =>
                {
                    bd.Property<string>("UserId")
                        .HasColumnType("nvarchar(450)");

                    bd.Property<string>("LoginProvider")
                        .HasColumnType("nvarchar(450)")
                        .HasMaxLength(128);

                    bd.Property<string>("Name")
                        .HasColumnType("nvarchar(450)")
                        .HasMaxLength(128);

                    bd.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    bd.HasKey("UserId", "LoginProvider", "Name");

                    bd.ToTable("AspNetUserTokens");
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", bd =>
                {
                    bd.HasOne("DeployServer.Data.ApplicationRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", bd =>
                {
                    bd.HasOne("DeployServer.Data.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", bd =>
                {
                    bd.HasOne("DeployServer.Data.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", bd =>
                {
                    bd.HasOne("DeployServer.Data.ApplicationRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    bd.HasOne("DeployServer.Data.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            b.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", bd =>
                {
                    bd.HasOne("DeployServer.Data.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
