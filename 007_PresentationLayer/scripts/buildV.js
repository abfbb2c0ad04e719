var buildVersion = "1.0.0";
