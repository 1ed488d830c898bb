namespace StandIns { public static class AccStandIn { public static WebApplication Create(string[] args) => throw new NotImplementedException(); } }
