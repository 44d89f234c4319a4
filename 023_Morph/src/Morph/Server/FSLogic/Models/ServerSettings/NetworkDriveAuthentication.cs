namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// How a network drive is mapped: with the account of the worker that maps it (Default), or with
/// the given user and password.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class NetworkDriveAuthentication : IEquatable<NetworkDriveAuthentication>
{
    public static class Tags
    {
        public const int Default = 0;
        public const int UserCredentials = 1;
    }

    private NetworkDriveAuthentication()
    {
    }

    public abstract int Tag { get; }

    public bool IsDefault => Tag == Tags.Default;

    public bool IsUserCredentials => Tag == Tags.UserCredentials;

    public static NetworkDriveAuthentication Default { get; } = new DefaultCase();

    public static NetworkDriveAuthentication NewUserCredentials(string user, string password) => new UserCredentials(user, password);

    public abstract bool Equals(NetworkDriveAuthentication other);

    public override bool Equals(object obj) => Equals(obj as NetworkDriveAuthentication);

    public abstract override int GetHashCode();

    [Serializable]
    internal sealed class DefaultCase : NetworkDriveAuthentication
    {
        public override int Tag => Tags.Default;

        public override bool Equals(NetworkDriveAuthentication other) => other is not null && other.IsDefault;

        public override int GetHashCode() => Tags.Default;

        public override string ToString() => "Default";
    }

    [Serializable]
    public sealed class UserCredentials : NetworkDriveAuthentication
    {
        internal readonly string _user;
        internal readonly string _password;

        internal UserCredentials(string user, string password)
        {
            _user = user;
            _password = password;
        }

        public override int Tag => Tags.UserCredentials;

        public string user => _user;

        public string password => _password;

        public override bool Equals(NetworkDriveAuthentication other) =>
            other is UserCredentials uc && string.Equals(_user, uc._user) && string.Equals(_password, uc._password);

        public override int GetHashCode() => HashCode.Combine(Tags.UserCredentials, _user, _password);

        /// <summary>Names the user only; the password is never shown.</summary>
        public override string ToString() => $"UserCredentials {_user}";
    }
}
