using System;
using System.Collections.Generic;
using UnityEngine;
using BradazaImplementationFramework;
using static Bradaza.Auth;

// The screens that AppStateControl drives. Each is a component found with GetComponent on the
// GameObject of the matching [Interface] field; AppStateControl calls ShowPanel when the flow enters
// the screen's state and UnShowPanel when it leaves it.

/// <summary>
/// LoginAttempt carries a LoginEventArgs; LoginComplete reports the sign-in's result.
/// </summary>
public interface ILogin
{
    event EventHandler LoginAttempt;
    event EventHandler GoToCreateAccount;
    event EventHandler GoToForgotPassword;
    void ShowPanel();
    void UnShowPanel();
    void LoginComplete(AuthError status_code);
}

/// <summary>
/// AccountCreated carries a CreateAccountEventArgs; AccountCreationComplete reports the result.
/// </summary>
public interface ICreateAccount
{
    event EventHandler AccountCreated;
    event EventHandler AccountCreatedClosed;
    void ShowPanel();
    void UnShowPanel();
    void AccountCreationComplete(AuthError status_code);
}

/// <summary>
/// hasInternet is set before the splash is shown; SplashDone ends the splash state.
/// </summary>
public interface ISplashScreen
{
    bool hasInternet { get; set; }
    event EventHandler SplashDone;
    void ShowPanel();
    void UnShowPanel();
}

/// <summary>
/// PasswordForgotten carries a ForgotPasswordEventArgs; ForgotPasswordComplete reports the result.
/// </summary>
public interface IForgotPassword
{
    event EventHandler PasswordForgotten;
    event EventHandler ForgotPasswordClosed;
    void ShowPanel();
    void UnShowPanel();
    void ForgotPasswordComplete(AuthError status_code);
}

/// <summary>
/// Progress runs from 0 to 1 while the content is installed.
/// </summary>
public interface IContentInstall
{
    void ShowPanel();
    void UnShowPanel();
    void ContentInstallProgress(float progress);
}

/// <summary>
/// PopulateSelectionItemMenu gets the item guids of a sub-category (value: installed or usable).
/// </summary>
public interface IEditAvatar
{
    void ShowPanel();
    void UnShowPanel();
    void PopulateSelectionItemMenu(BradazaImplementationEnums.SubCategories subCategory, Dictionary<string, bool> guids);
}

public interface IAppAvatars
{
    void ShowPanel();
    void UnShowPanel();
    void AppAvatarSelectedLoaded(GameObject avatar);
}

public interface IUserAvatars
{
    void ShowPanel();
    void UnShowPanel();
    void UserAvatarSelectedLoaded(GameObject avatar);
}

public interface IShare
{
    void ShowPanel();
    void UnShowPanel();
}

public interface IExport
{
    void ShowPanel();
    void UnShowPanel();
}

/// <summary>
/// MenuStateControl looks the menu up but calls nothing on it.
/// </summary>
public interface IMenu
{
}

/// <summary>
/// Marks a GameObject field whose object must carry a component of the given interface.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InterfaceAttribute : PropertyAttribute
{
    public readonly Type InterfaceType;

    public InterfaceAttribute(Type interfaceType)
    {
        InterfaceType = interfaceType;
    }
}

public class LoginEventArgs : EventArgs
{
    public string username;
    public string password;
}

public class CreateAccountEventArgs : EventArgs
{
    public string email;
    public string username;
    public string password;
}

public class ForgotPasswordEventArgs : EventArgs
{
    public string email;
}
