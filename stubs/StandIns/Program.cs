// Stand-ins for the hosts that can't run on these machines: "map" for the map service,
// "acc DATA.json" for an ACC video server. The address is the usual --urls setting.
using StandIns;

var app = args.FirstOrDefault() == "acc" ? AccStandIn.Create(args[1], args[2..]) : MapStandIn.Create(args[1..]);
app.Run();
