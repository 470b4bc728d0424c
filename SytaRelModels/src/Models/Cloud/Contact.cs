using System.Collections.Generic;

namespace SytaRel.Models.Cloud
{
    /// <summary>
    /// A labelled value of a cloud contact or note ("home" and a phone number).
    /// </summary>
    public class LabelField<T>
    {
        public string Label { get; set; }
        public T Field { get; set; }
    }

    public class LabelField : LabelField<string>
    {
    }

    /// <summary>
    /// A note's field; an attachment names the attachment file by its key.
    /// </summary>
    public class NoteLabelField : LabelField
    {
        public string AttachmentId { get; set; }
    }

    public class StreetItem
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// One account of a contact's instant-message entry.
    /// </summary>
    public class InstantMessageItem
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// A contact's social profile: its kind and the user name on it.
    /// </summary>
    public class ProfileField
    {
        public string Label { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// A cloud contact as the cloud engine sends it in a file's key.
    /// </summary>
    public class ContactBase
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PhoneticFirstName { get; set; }
        public string PhoneticLastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string NickName { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Birthday { get; set; }
        public string Notes { get; set; }
        public List<LabelField> Phones { get; set; }
        public List<LabelField> EmailAddresses { get; set; }
        public List<LabelField> Urls { get; set; }
        public List<LabelField<List<StreetItem>>> StreetAddresses { get; set; }
        public List<LabelField> Dates { get; set; }
        public List<LabelField> RelatedNames { get; set; }
        public List<LabelField<List<InstantMessageItem>>> IMs { get; set; }
        public List<ProfileField> Profiles { get; set; }
    }

    public class CalendarContent
    {
        public string Location { get; set; }
        public string Organizer { get; set; }
        public string Attachs { get; set; }
        public string Description { get; set; }
    }

    public enum ICloudTypeNumber
    {
        Computer,
        PhotoAndVideo,
        Contact,
        Note,
        Calendar,
        Reminder
    }

    /// <summary>
    /// The messenger tokens by which the number of chosen items of each iCloud kind is sent.
    /// </summary>
    public enum ICloudDataType
    {
        DiskNumber,
        PhotoNumber,
        ContactNumber,
        NoteNumber,
        ReminderNumber,
        CalendarNumber
    }

    public class ICloudType : SelectedBindBase
    {
        private int? number;

        public ICloudTypeNumber Type { get; set; }

        /// <summary>
        /// The item count the engine reported; the cloud page shows it beside the type.
        /// </summary>
        public int? Number
        {
            get { return number; }
            set
            {
                number = value;
                RaisePropertyChanged(nameof(Number));
            }
        }
    }
}
