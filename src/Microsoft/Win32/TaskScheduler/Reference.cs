namespace Microsoft.Win32.TaskScheduler {
    [System.Runtime.Serialization.DataContractAttribute(Name="DaysOfTheWeek", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Win32.TaskScheduler")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    public enum DaysOfTheWeek : short {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sunday = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monday = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Tuesday = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Wednesday = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thursday = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Friday = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Saturday = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllDays = 127,
    }
}


[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="ConfigureReplicationRequest", Namespace="")]
public class ConfigureReplicationRequest : IxraTia.Service.Services.Requests.BaseRequest {
    
    private System.Nullable<short> DaysIntervalField;
    
    private Microsoft.Win32.TaskScheduler.DaysOfTheWeek[] DaysOfWeekField;
    
    private System.Nullable<bool> EnabledField;
    
    private System.Nullable<IxraTia.Service.ConstantsRECCURENCE> RecurrenceField;
    
    private System.Nullable<System.TimeSpan> RepetitionIntervalField;
    
    private string SQLConnectionStringField;
    
    private System.Nullable<System.DateTime> StartTimeField;
    
    private string TaskNameField;
    
    private System.Nullable<short> WeeksIntervalField;
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<short> DaysInterval {
        get {
            return this.DaysIntervalField;
        }
        set {
            this.DaysIntervalField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public Microsoft.Win32.TaskScheduler.DaysOfTheWeek[] DaysOfWeek {
        get {
            return this.DaysOfWeekField;
        }
        set {
            this.DaysOfWeekField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> Enabled {
        get {
            return this.EnabledField;
        }
        set {
            this.EnabledField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<IxraTia.Service.ConstantsRECCURENCE> Recurrence {
        get {
            return this.RecurrenceField;
        }
        set {
            this.RecurrenceField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.TimeSpan> RepetitionInterval {
        get {
            return this.RepetitionIntervalField;
        }
        set {
            this.RepetitionIntervalField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string SQLConnectionString {
        get {
            return this.SQLConnectionStringField;
        }
        set {
            this.SQLConnectionStringField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> StartTime {
        get {
            return this.StartTimeField;
        }
        set {
            this.StartTimeField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string TaskName {
        get {
            return this.TaskNameField;
        }
        set {
            this.TaskNameField = value;
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<short> WeeksInterval {
        get {
            return this.WeeksIntervalField;
        }
        set {
            this.WeeksIntervalField = value;
        }
    }
}

namespace IxraTia.Service.Services.Responses {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDiagnosticResponse", Namespace="http://schemas.datacontract.org/2004/07/IxraTia.Servic" +
        "e.Services.Responses")]
    public class GetDiagnosticResponse : IxraTia.Service.Services.Responses.BaseResponse {
        
        private string ResultDataField;
        
        private string ResultSummaryField;
        
        private System.DateTime RunDateTimeField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ResultData {
            get {
                return this.ResultDataField;
            }
            set {
                this.ResultDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ResultSummary {
            get {
                return this.ResultSummaryField;
            }
            set {
                this.ResultSummaryField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime RunDateTime {
            get {
                return this.RunDateTimeField;
            }
            set {
                this.RunDateTimeField = value;
            }
        }
    }
}


namespace IxraTia.Service.Services.Requests {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPriceRequest", Namespace="http://schemas.datacontract.org/2004/07/IxraTia.Servic" +
        "e.Services.Requests")]
    public class GetPriceRequest : IxraTia.Service.Services.Requests.BaseRequest {
        
        private string InputXMLField;
        
        private string SQLConnectionStringField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string InputXML {
            get {
                return this.InputXMLField;
            }
            set {
                this.InputXMLField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SQLConnectionString {
            get {
                return this.SQLConnectionStringField;
            }
            set {
                this.SQLConnectionStringField = value;
            }
        }
    }
}


namespace IxraTia.Service.Services.Requests {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDiagnosticRequest", Namespace="http://schemas.datacontract.org/2004/07/IxraTia.Servic" +
        "e.Services.Requests")]
    public class GetDiagnosticRequest : IxraTia.Service.Services.Requests.BaseRequest {
        
        private int DiagnosticIDField;
        
        private string SQLConnectionStringField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DiagnosticID {
            get {
                return this.DiagnosticIDField;
            }
            set {
                this.DiagnosticIDField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SQLConnectionString {
            get {
                return this.SQLConnectionStringField;
            }
            set {
                this.SQLConnectionStringField = value;
            }
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IPricingService")]
public interface IPricingService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/PingService", ReplyAction="http://tempuri.org/IPricingService/PingServiceResponse")]
    IxraTia.Service.Services.Responses.BaseResponse PingService(IxraTia.Service.Services.Requests.GetDiagnosticRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/PingService", ReplyAction="http://tempuri.org/IPricingService/PingServiceResponse")]
    System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.BaseResponse> PingServiceAsync(IxraTia.Service.Services.Requests.GetDiagnosticRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/GetDiagnostic", ReplyAction="http://tempuri.org/IPricingService/GetDiagnosticResponse")]
    IxraTia.Service.Services.Responses.GetDiagnosticResponse GetDiagnostic(IxraTia.Service.Services.Requests.GetDiagnosticRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/GetDiagnostic", ReplyAction="http://tempuri.org/IPricingService/GetDiagnosticResponse")]
    System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.GetDiagnosticResponse> GetDiagnosticAsync(IxraTia.Service.Services.Requests.GetDiagnosticRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/GetPrice", ReplyAction="http://tempuri.org/IPricingService/GetPriceResponse")]
    IxraTia.Service.Services.Responses.GetPriceResponse GetPrice(IxraTia.Service.Services.Requests.GetPriceRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/GetPrice", ReplyAction="http://tempuri.org/IPricingService/GetPriceResponse")]
    System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.GetPriceResponse> GetPriceAsync(IxraTia.Service.Services.Requests.GetPriceRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/ConfigureReplication", ReplyAction="http://tempuri.org/IPricingService/ConfigureReplicationResponse")]
    IxraTia.Service.Services.Responses.ConfigureReplicationResponse ConfigureReplication(ConfigureReplicationRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPricingService/ConfigureReplication", ReplyAction="http://tempuri.org/IPricingService/ConfigureReplicationResponse")]
    System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.ConfigureReplicationResponse> ConfigureReplicationAsync(ConfigureReplicationRequest request);
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class PricingServiceClient : System.ServiceModel.ClientBase<IPricingService>, IPricingService {
    
    public PricingServiceClient() {
    }
    
    public PricingServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public PricingServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public PricingServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public PricingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public IxraTia.Service.Services.Responses.BaseResponse PingService(IxraTia.Service.Services.Requests.GetDiagnosticRequest request) {
        return base.Channel.PingService(request);
    }
    
    public System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.BaseResponse> PingServiceAsync(IxraTia.Service.Services.Requests.GetDiagnosticRequest request) {
        return base.Channel.PingServiceAsync(request);
    }
    
    public IxraTia.Service.Services.Responses.GetDiagnosticResponse GetDiagnostic(IxraTia.Service.Services.Requests.GetDiagnosticRequest request) {
        return base.Channel.GetDiagnostic(request);
    }
    
    public System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.GetDiagnosticResponse> GetDiagnosticAsync(IxraTia.Service.Services.Requests.GetDiagnosticRequest request) {
        return base.Channel.GetDiagnosticAsync(request);
    }
    
    public IxraTia.Service.Services.Responses.GetPriceResponse GetPrice(IxraTia.Service.Services.Requests.GetPriceRequest request) {
        return base.Channel.GetPrice(request);
    }
    
    public System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.GetPriceResponse> GetPriceAsync(IxraTia.Service.Services.Requests.GetPriceRequest request) {
        return base.Channel.GetPriceAsync(request);
    }
    
    public IxraTia.Service.Services.Responses.ConfigureReplicationResponse ConfigureReplication(ConfigureReplicationRequest request) {
        return base.Channel.ConfigureReplication(request);
    }
    
    public System.Threading.Tasks.Task<IxraTia.Service.Services.Responses.ConfigureReplicationResponse> ConfigureReplicationAsync(ConfigureReplicationRequest request) {
        return base.Channel.ConfigureReplicationAsync(request);
    }
}
