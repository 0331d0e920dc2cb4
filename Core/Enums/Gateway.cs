/*
 * Declares gateway ids and a flags set combining gateways, document kinds, platforms and query
 * kinds. GatewayFlags.None takes bit 0 instead of zero, so default(GatewayFlags) matches no named
 * value.
 */
using System;

namespace Core.Enums;




public enum Gateway
{
    None = 0,
    Internal = 1,
    WaveOMS = 9928,
}

[System.Flags]
public enum GatewayFlags
{
    None = 1 << 0,
    Internal = 1 << 1,

    WaveOMS = 1 << 2,

    //Documentos
    PurchaseOrder = 1 << 3,
    SalesOrder = 1 << 4,

    //CadastroUnico
    ItemMasterData = 1 << 5,
    BusinessPartnerMasterData = 1 << 6,


    Shopify = 1 << 7,
    Magento = 1 << 8,

    //Tipo de consulta
    Insert = 1 << 9,
    Update = 1 << 10,
    Delete = 1 << 11,
    Select = 1 << 12,
}
