using System;
using System.Linq;
using Core.DB.Interfaces;
using Core.Interfaces;

namespace Core.DB;

public static class SqlScriptsHelper {
    public static TScriptData GetScripts<TScriptData>(IRecordSet rs) where TScriptData : class, IScriptData {
        var interfaceType = typeof(TScriptData);
        
        // Tenta encontrar uma classe que implemente a interface e tenha um construtor apropriado
        var implementationType = interfaceType.Assembly.GetTypes()
            .FirstOrDefault(t => interfaceType.IsAssignableFrom(t) &&
                                 !t.IsInterface &&
                                 !t.IsAbstract &&
                                 t.GetConstructor(new Type[] { typeof(RecordSet) }) != null);

        // Se não encontrar, retorna null
        if (implementationType == null)
            return default;

        // Cria a instância da classe concreta
        return Activator.CreateInstance(implementationType, rs) as TScriptData;
    }
}
