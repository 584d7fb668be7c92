// Runs once when the framework starts (ApplicationManager.Initialize), before latlong.js.
Application.Set("boot_started", true);
Application.Set("boot_finished", true);
