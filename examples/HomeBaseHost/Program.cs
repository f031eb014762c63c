// A short example host: loads HBIpp the way the HomeBase host program does and runs its jobs
// from commands typed on standard input.
using System;
using System.Collections.Generic;
using HBServiceEngine;
using LeftNavigationPane.MyApplications.Model;
using LeftNavigationPane.MyApplications.ViewModel;

// The context is set before the service is created, which is the order the tests' Start helper
// also uses. The program keeps loginState so that the commands below can change its state and app
// lists later.
LoginState loginState = new LoginState();
LoginStateFactory.SetCurrentContext(loginState);

IQBService service = new HBAttachServices.ServiceCreator().CreateService();
// Each list the service pushes back is printed here, for example after a subscribed or recommended
// command raises the app-change callback.
service.RegisterCallBack(entries =>
{
    Console.WriteLine("refreshed:");
    Print(entries);
});

string line;
while ((line = Console.ReadLine()) != null)
{
    // A count of 3 keeps everything after the second word as one piece, so "subscribed sub1 Big
    // Payroll" gives the ID sub1 and the name "Big Payroll". A blank line gives the command "" and
    // falls through to the usage text.
    string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0] : "";

    // TryParse also accepts numbers, so "state 7" would parse; IsDefined then rejects any value
    // that is not a named state.
    if (command == "state" && words.Length == 2 && Enum.TryParse(words[1], out IAMLoginState state) && Enum.IsDefined(state))
    {
        loginState.CurrentState = state;
    }
    else if ((command == "subscribed" || command == "recommended") && words.Length == 3)
    {
        bool subscribed = command == "subscribed";
        ApplicationInfo app = new ApplicationInfo
        {
            MasterAppId = words[1],
            AppName = words[2],
            SubscribedAppIconPath = $"icons/{words[1]}.subscribed.ico",
            RecommendedAppIconPath = $"icons/{words[1]}.recommended.ico"
        };
        (subscribed ? loginState.SubscribedApps : loginState.RecoApps).Add(app);
        // The ?. skips the call while no handler is attached to the context. The flag tells the
        // listener which list changed.
        loginState.AppChangeCallBack?.Invoke(subscribed);
    }
    else if (command == "sample" && words.Length == 2 && (words[1] == "1" || words[1] == "0"))
    {
        // This calls into the native FeaturesBridge.DLL; the tests show that true makes the
        // listing empty.
        FeaturesBridge.SetSampleCoFile(words[1] == "1");
    }
    else if (command == "list" && words.Length == 1)
    {
        Print(service.GetServiceMetaData());
    }
    else if (command == "click" && words.Length == 2)
    {
        Console.WriteLine(service.Execute(words[1]));
    }
    else
    {
        Console.WriteLine("commands: state NAME | subscribed ID NAME | recommended ID NAME | sample 1|0 | list | click ID");
    }
}

static void Print(List<srvMetaData> entries)
{
    foreach (srvMetaData entry in entries)
    {
        // The priority is printed as a number, so an app entry shows 100 and the App Center entry
        // shows 101.
        Console.WriteLine($"{entry.subTypeID} | {entry.srvText4Image} | {entry.srvTextunderImage} | {(int)entry.priority} | {entry.isSubscribed} | {entry.srvIcon}");
    }
}
