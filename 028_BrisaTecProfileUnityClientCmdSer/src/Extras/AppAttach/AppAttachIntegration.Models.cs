/*
 * Plain data classes for app attach messages, serialized with Newtonsoft.Json. A message carries
 * paging and user metadata plus its package signature as a string. The decoded signature object
 * holds a UPN, a host identifier and a list of package entries, each with image path, names,
 * registration flags and custom data. Two further classes describe a who-am-I request and its
 * response.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach
{
    public class AppAttachMessage
    {
        public DateTime CreatedDate { get; set; }
        public string Scenario { get; set; }
        public string UserSid { get; set; }
        public int Version { get; set; }
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
        public string PackageSignature { get; set; }
        /// <summary>
        /// JsonIgnore keeps this object out of Newtonsoft serialization, so only the
        /// PackageSignature string is read or written, and this property has to be filled
        /// separately.
        /// </summary>
        [JsonIgnore]
        public AppAttachPackageSignature PackageSignatureDecoded { get; set; }

        /// <summary>
        /// The explicit public parameterless constructor lets Newtonsoft create the object before
        /// setting properties.
        /// </summary>
        public AppAttachMessage() { }
    }

    public class AppAttachPackageSignature
    {
        public string UPN { get; set; }
        public string HostIdentifier { get; set; }
        public List<AppAttachPackageMessage> Packages { get; set; }        

        public AppAttachPackageSignature() { }
    }


    public class AppAttachPackageMessage
    {
        public string ImagePath { get; set; }   
        public bool OnDemandRegister { get; set; }
        public int FailHealthCheckOnStagingFailure { get; set; }
        public string FamilyName { get; set; }
        public string PackageName { get; set; }
        public string PackageOwnerName { get; set; }
        public string CustomData { get; set; }   
        
        public AppAttachPackageMessage() { }
    }


    public class AppAttachWhoAmI
    {
        public string PackageOwnerName { get; set; }     
        public string HostIdentifier { get; set; }
        public string Version { get; set; }

        public AppAttachWhoAmI() { }
    }

    public class AppAttachWhoAmIResponse
    {
        public string Context { get; set; }
        public string HostIdentifier { get; set; }
        public string Version { get; set; }

        public AppAttachWhoAmIResponse() { }
    }
}
