// The side menu's commands. getMainViewCommands gets the 13 labels in the order
// NavigationController passes them and returns a List<UICommand>. Roles are the service codes
// that may see a command; AUTH (every signed-in user) keeps a command off the home page.
function getMainViewCommands(localize, vehicleList, reporting, maintenances, maintenancesView, deadlines,
                             engineLock, service, parkingProtection, privacy, home, logout, credits) {
    var model = importNamespace('DorteTia.Mobile.Model');
    var commands = new (System.Collections.Generic.List(model.UICommand))();

    function add(key, title, roles, icon, homePageIcon) {
        var command = new model.UICommand();
        command.Key = key;
        command.Title = title;
        command.Roles = roles;
        command.Icon = icon;
        command.HomePageIcon = homePageIcon;
        onUICommandExecute(command, function (sender, args) {
            navigateTo(key, []);
        });
        commands.Add(command);
    }

    add('FLEETMANAGEMENT', localize, ['FLEET'], 'M12 2 C8 2 5 5 5 9 C5 14 12 22 12 22 C12 22 19 14 19 9 C19 5 16 2 12 2 Z', 'map');
    add('VEHICLESLISTTRACKING', vehicleList, ['FLEET'], 'M3 5 L21 5 L21 7 L3 7 Z M3 11 L21 11 L21 13 L3 13 Z M3 17 L21 17 L21 19 L3 19 Z', 'list');
    add('VEHICLESLISTREPORT', reporting, ['REPORT'], 'M4 20 L4 10 L8 10 L8 20 Z M10 20 L10 4 L14 4 L14 20 Z M16 20 L16 13 L20 13 L20 20 Z', 'report');
    add('VEHICLESMAINTENANCE', maintenances, ['MAINTENANCE_PLUS'], 'M4 4 L20 4 L20 20 L4 20 Z', 'maintenance');
    add('VEHICLESMAINTENANCE', maintenancesView, ['MAINTENANCE'], 'M4 4 L20 4 L20 20 L4 20 Z', 'maintenance');
    add('SCHEDULED_EVENT', deadlines, ['SCHEDULED_EVENT'], 'M4 6 L20 6 L20 20 L4 20 Z M7 2 L9 2 L9 6 L7 6 Z M15 2 L17 2 L17 6 L15 6 Z', 'deadlines');
    add('VEHICLESLISTENGINELOCK', engineLock, ['ENGINE_LOCK'], 'M6 10 L18 10 L18 20 L6 20 Z M8 10 L8 6 L16 6 L16 10 L14 10 L14 8 L10 8 L10 10 Z', 'lock');
    add('VEHICLESLISTSERVICE', service, ['SERVICE_MODE'], 'M12 4 L20 12 L12 20 L4 12 Z', 'service');
    add('PARKING_PROTECTION', parkingProtection, ['PARKING_PROTECTION'], 'M12 2 L20 6 L20 12 C20 17 12 22 12 22 C12 22 4 17 4 12 L4 6 Z', 'shield');
    add('PRIVACY', privacy, ['PRIVACY'], 'M2 12 C6 6 18 6 22 12 C18 18 6 18 2 12 Z', 'privacy');
    add('HOMEPAGE', home, ['AUTH'], 'M12 3 L21 11 L18 11 L18 20 L6 20 L6 11 L3 11 Z', 'home');
    add('LOGOUT', logout, ['AUTH'], 'M4 4 L12 4 L12 6 L6 6 L6 18 L12 18 L12 20 L4 20 Z M14 8 L20 12 L14 16 Z', 'logout');
    add('CREDITSPAGE', credits, ['AUTH'], 'M11 4 L13 4 L13 6 L11 6 Z M11 9 L13 9 L13 20 L11 20 Z', 'credits');
    return commands;
}
