/*
 * Holds the sign-up form's values for binding and keeps the computed CanSignUp current by raising
 * its change notice from each setter whose value it reads.
 */
using System;
using System.Collections.Generic;
using Beltetro.Common;
using OBRIRIO.Client;

namespace Beltetro.Models
{
    /// <summary>
    /// The sign-up form: the new account's e-mail, password, organisation and country.
    /// </summary>
    [Serializable]
    public class SignUpData : ModelBase
    {
        private string _email;
        private string _password;
        private string _confirmedPassword;
        private string _companyName;
        private IEnumerable<Country> _countries;
        private Country _selectedCountry;

        /// <summary>
        /// This setter and the other form setters raise CanSignUp's change only when SetProperty
        /// returns true, so a binding on CanSignUp is re-read as the form fills; a new field
        /// without this would leave it stale.
        /// </summary>
        public string Email { get => _email; set { if (SetProperty(ref _email, value)) OnPropertyChanged(nameof(CanSignUp)); } }

        /// <summary>
        /// CanSignUp tests both passwords with IsNullOrEmpty, so a password of spaces counts as
        /// filled, unlike Email and CompanyName.
        /// </summary>
        public string Password { get => _password; set { if (SetProperty(ref _password, value)) OnPropertyChanged(nameof(CanSignUp)); } }

        public string ConfirmedPassword { get => _confirmedPassword; set { if (SetProperty(ref _confirmedPassword, value)) OnPropertyChanged(nameof(CanSignUp)); } }

        public string CompanyName { get => _companyName; set { if (SetProperty(ref _companyName, value)) OnPropertyChanged(nameof(CanSignUp)); } }

        /// <summary>
        /// No CanSignUp notice here, as CanSignUp never reads the list.
        /// </summary>
        public IEnumerable<Country> Countries { get => _countries; set => SetProperty(ref _countries, value); }

        public Country SelectedCountry { get => _selectedCountry; set { if (SetProperty(ref _selectedCountry, value)) OnPropertyChanged(nameof(CanSignUp)); } }

        /// <summary>
        /// True once every field is filled in and a country is chosen; the server checks the rules.
        /// </summary>
        public bool CanSignUp =>
            !string.IsNullOrWhiteSpace(Email) &&
            !string.IsNullOrEmpty(Password) &&
            !string.IsNullOrEmpty(ConfirmedPassword) &&
            !string.IsNullOrWhiteSpace(CompanyName) &&
            SelectedCountry != null;
    }
}
