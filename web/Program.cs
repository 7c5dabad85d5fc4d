using BusinessRepository.IServices.IData;
using BusinessRepository.MailServices;
using DataLayer;
using DataLayer.Data;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
var serverVersion = new MariaDbServerVersion(new Version(10, 11));
builder.Services.AddDbContext<TruckDbContext>(o => o.UseMySql(builder.Configuration.GetConnectionString("TruckDb"), serverVersion));
builder.Services.AddSingleton(new ChildDbContextFactory(serverVersion));
builder.Services.AddSingleton<AuthUtils>();
builder.Services.AddSingleton<MailSender>();
builder.Services.AddSignalR();
builder.Services.AddControllers();

var app = builder.Build();
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<TruckDbContext>().Database.EnsureCreated();
app.MapControllers();
app.Run();
