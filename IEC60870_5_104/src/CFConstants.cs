namespace IEC60870_5_104
{
    /// <summary>
    /// casue of transmission.
    /// </summary>
    public enum CausesOfTrasmission:byte{
      /// <summary>
      /// invalid.
      /// </summary>
      invalid = 0
      /// <summary>
      /// periodic or cyclic.
      /// </summary>
      ,periodic_cyclic = 1
      /// <summary>
      /// background scan.
      /// </summary>
      ,background_scan = 2
      /// <summary>
      /// spontaneous.
      /// </summary>
      ,spontaneous = 3
      /// <summary>
      /// initialized.
      /// </summary>
      ,initialized = 4
      /// <summary>
      /// request or requested.
      /// </summary>
      ,request_or_requested = 5
      /// <summary>
      /// activation.
      /// </summary>
      ,activation = 6
      /// <summary>
      /// activation confirmation.
      /// </summary>
      ,activation_confirmation = 7
      /// <summary>
      /// deactivation.
      /// </summary>
      ,deactivation = 8
      /// <summary>
      /// deactivation confirmation.
      /// </summary>
      ,deactivation_confirmation = 9
      /// <summary>
      /// activation termination.
      /// </summary>
      ,activation_termination = 10
      /// <summary>
      /// return information caused by a remote command.
      /// </summary>
      ,return_information_caused_by_a_remote_command = 11
      /// <summary>
      /// return information caused by a local command.
      /// </summary>
      ,return_information_caused_by_a_local_command = 12
      /// <summary>
      /// file transfer.
      /// </summary>
      ,file_transfer = 13
      /// <summary>
      /// interrogated by station interrogation.
      /// </summary>
      ,interrogated_by_station_interrogation = 20
      /// <summary>
      /// interrogated by group 1 interrogation.
      /// </summary>
      ,interrogated_by_group_1_interrogation = 21
      /// <summary>
      /// interrogated by group 2 interrogation.
      /// </summary>
      ,interrogated_by_group_2_interrogation = 22
      /// <summary>
      /// interrogated by group 3 interrogation.
      /// </summary>
      ,interrogated_by_group_3_interrogation = 23
      /// <summary>
      /// interrogated by group 4 interrogation.
      /// </summary>
      ,interrogated_by_group_4_interrogation = 24
      /// <summary>
      /// interrogated by group 5 interrogation.
      /// </summary>
      ,interrogated_by_group_5_interrogation = 25
      /// <summary>
      /// interrogated by group 6 interrogation.
      /// </summary>
      ,interrogated_by_group_6_interrogation = 26
      /// <summary>
      /// interrogated by group 7 interrogation.
      /// </summary>
      ,interrogated_by_group_7_interrogation = 27
      /// <summary>
      /// interrogated by group 8 interrogation.
      /// </summary>
      ,interrogated_by_group_8_interrogation = 28
      /// <summary>
      /// interrogated by group 9 interrogation.
      /// </summary>
      ,interrogated_by_group_9_interrogation = 29
      /// <summary>
      /// interrogated by group 10 interrogation.
      /// </summary>
      ,interrogated_by_group_10_interrogation = 30
      /// <summary>
      /// interrogated by group 11 interrogation.
      /// </summary>
      ,interrogated_by_group_11_interrogation = 31
      /// <summary>
      /// interrogated by group 12 interrogation.
      /// </summary>
      ,interrogated_by_group_12_interrogation = 32
      /// <summary>
      /// interrogated by group 13 interrogation.
      /// </summary>
      ,interrogated_by_group_13_interrogation = 33
      /// <summary>
      /// interrogated by group 14 interrogation.
      /// </summary>
      ,interrogated_by_group_14_interrogation = 34
      /// <summary>
      /// interrogated by group 15 interrogation.
      /// </summary>
      ,interrogated_by_group_15_interrogation = 35
      /// <summary>
      /// interrogated by group 16 interrogation.
      /// </summary>
      ,interrogated_by_group_16_interrogation = 36
      /// <summary>
      /// requested by general counter request.
      /// </summary>
      ,requested_by_general_counter_request = 37
      /// <summary>
      /// requested by group 1 counter request.
      /// </summary>
      ,requested_by_group_1_counter_request = 38
      /// <summary>
      /// requested by group 2 counter request.
      /// </summary>
      ,requested_by_group_2_counter_request = 39
      /// <summary>
      /// requested by group 3 counter request.
      /// </summary>
      ,requested_by_group_3_counter_request = 40
      /// <summary>
      /// requested by group 4 counter request.
      /// </summary>
      ,requested_by_group_4_counter_request = 41
      /// <summary>
      /// unknown type identification.
      /// </summary>
      ,unknown_type_identification = 44
      /// <summary>
      /// unknown cause of transmission.
      /// </summary>
      ,unknown_cause_of_transmission = 45
      /// <summary>
      /// unknown common addres of ASDU.
      /// </summary>
      ,unknown_common_address_of_ASDU = 46
      /// <summary>
      /// unknown information object address.
      /// </summary>
      ,unknown_information_object_address = 47
    };
    /// <summary>
    /// qcc requested.
    /// </summary>
    public enum QCCRequests:byte{
      /// <summary>
      /// no counter requested.
      /// </summary>
      noCounterRequested =0
      /// <summary>
      /// request counter group 1.
      /// </summary>
      ,requestCounteGroup1 = 1
      /// <summary>
      /// request counter group 2.
      /// </summary>
      , requestCounteGroup2 =2
      /// <summary>
      /// request counter group 3.
      /// </summary>
      ,requestCounteGroup3 = 3
      /// <summary>
      /// request counter group 4.
      /// </summary>
      ,requestCounteGroup4 = 4
      /// <summary>
      /// general request counter.
      /// </summary>
      ,generalRequestCounter = 5
    };
    /// <summary>
    /// qcc freeze commands.
    /// </summary>
    public enum QCCFreezes :byte{
      /// <summary>
      /// read values.
      /// </summary>
      read =0
      /// <summary>
      /// counter freeze without reset.
      /// </summary>
      ,counterFreezeWithoutReset = 1
      /// <summary>
      /// counter freeze with reset.
      /// </summary>
      ,counterFreezeWithReset = 2
      /// <summary>
      /// reset counter.
      /// </summary>
      ,counterReset = 3
    };

}
