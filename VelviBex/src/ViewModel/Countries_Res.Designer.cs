namespace VelviBex.ViewModel {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Countries_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VelviBex.ViewModel.Countries_Res", typeof(Countries_Res).Assembly);
                }
                return resourceMan;
            }
        }
        internal static string Country0 { get { return ResourceManager.GetString("Country0", resourceCulture); } }
        internal static string Country1 { get { return ResourceManager.GetString("Country1", resourceCulture); } }
        internal static string Country2 { get { return ResourceManager.GetString("Country2", resourceCulture); } }
        internal static string Country3 { get { return ResourceManager.GetString("Country3", resourceCulture); } }
        internal static string Country4 { get { return ResourceManager.GetString("Country4", resourceCulture); } }
        internal static string Country5 { get { return ResourceManager.GetString("Country5", resourceCulture); } }
        internal static string Country6 { get { return ResourceManager.GetString("Country6", resourceCulture); } }
        internal static string Country7 { get { return ResourceManager.GetString("Country7", resourceCulture); } }
        internal static string Country8 { get { return ResourceManager.GetString("Country8", resourceCulture); } }
        internal static string Country9 { get { return ResourceManager.GetString("Country9", resourceCulture); } }
        internal static string Country10 { get { return ResourceManager.GetString("Country10", resourceCulture); } }
        internal static string Country11 { get { return ResourceManager.GetString("Country11", resourceCulture); } }
        internal static string Country12 { get { return ResourceManager.GetString("Country12", resourceCulture); } }
        internal static string Country13 { get { return ResourceManager.GetString("Country13", resourceCulture); } }
        internal static string Country14 { get { return ResourceManager.GetString("Country14", resourceCulture); } }
        internal static string Country15 { get { return ResourceManager.GetString("Country15", resourceCulture); } }
        internal static string Country16 { get { return ResourceManager.GetString("Country16", resourceCulture); } }
        internal static string Country17 { get { return ResourceManager.GetString("Country17", resourceCulture); } }
        internal static string Country18 { get { return ResourceManager.GetString("Country18", resourceCulture); } }
        internal static string Country19 { get { return ResourceManager.GetString("Country19", resourceCulture); } }
        internal static string Country20 { get { return ResourceManager.GetString("Country20", resourceCulture); } }
        internal static string Country21 { get { return ResourceManager.GetString("Country21", resourceCulture); } }
        internal static string Country22 { get { return ResourceManager.GetString("Country22", resourceCulture); } }
        internal static string Country23 { get { return ResourceManager.GetString("Country23", resourceCulture); } }
        internal static string Country24 { get { return ResourceManager.GetString("Country24", resourceCulture); } }
        internal static string Country25 { get { return ResourceManager.GetString("Country25", resourceCulture); } }
        internal static string Country26 { get { return ResourceManager.GetString("Country26", resourceCulture); } }
        internal static string Country27 { get { return ResourceManager.GetString("Country27", resourceCulture); } }
        internal static string Country28 { get { return ResourceManager.GetString("Country28", resourceCulture); } }
        internal static string Country29 { get { return ResourceManager.GetString("Country29", resourceCulture); } }
        internal static string Country30 { get { return ResourceManager.GetString("Country30", resourceCulture); } }
        internal static string Country31 { get { return ResourceManager.GetString("Country31", resourceCulture); } }
        internal static string Country32 { get { return ResourceManager.GetString("Country32", resourceCulture); } }
        internal static string Country33 { get { return ResourceManager.GetString("Country33", resourceCulture); } }
        internal static string Country34 { get { return ResourceManager.GetString("Country34", resourceCulture); } }
        internal static string Country35 { get { return ResourceManager.GetString("Country35", resourceCulture); } }
        internal static string Country36 { get { return ResourceManager.GetString("Country36", resourceCulture); } }
        internal static string Country37 { get { return ResourceManager.GetString("Country37", resourceCulture); } }
        internal static string Country38 { get { return ResourceManager.GetString("Country38", resourceCulture); } }
        internal static string Country39 { get { return ResourceManager.GetString("Country39", resourceCulture); } }
        internal static string Country40 { get { return ResourceManager.GetString("Country40", resourceCulture); } }
        internal static string Country41 { get { return ResourceManager.GetString("Country41", resourceCulture); } }
        internal static string Country42 { get { return ResourceManager.GetString("Country42", resourceCulture); } }
        internal static string Country43 { get { return ResourceManager.GetString("Country43", resourceCulture); } }
        internal static string Country44 { get { return ResourceManager.GetString("Country44", resourceCulture); } }
        internal static string Country45 { get { return ResourceManager.GetString("Country45", resourceCulture); } }
        internal static string Country46 { get { return ResourceManager.GetString("Country46", resourceCulture); } }
        internal static string Country47 { get { return ResourceManager.GetString("Country47", resourceCulture); } }
        internal static string Country48 { get { return ResourceManager.GetString("Country48", resourceCulture); } }
        internal static string Country49 { get { return ResourceManager.GetString("Country49", resourceCulture); } }
        internal static string Country50 { get { return ResourceManager.GetString("Country50", resourceCulture); } }
        internal static string Country51 { get { return ResourceManager.GetString("Country51", resourceCulture); } }
        internal static string Country52 { get { return ResourceManager.GetString("Country52", resourceCulture); } }
        internal static string Country53 { get { return ResourceManager.GetString("Country53", resourceCulture); } }
        internal static string Country54 { get { return ResourceManager.GetString("Country54", resourceCulture); } }
        internal static string Country55 { get { return ResourceManager.GetString("Country55", resourceCulture); } }
        internal static string Country56 { get { return ResourceManager.GetString("Country56", resourceCulture); } }
        internal static string Country57 { get { return ResourceManager.GetString("Country57", resourceCulture); } }
        internal static string Country58 { get { return ResourceManager.GetString("Country58", resourceCulture); } }
        internal static string Country59 { get { return ResourceManager.GetString("Country59", resourceCulture); } }
        internal static string Country60 { get { return ResourceManager.GetString("Country60", resourceCulture); } }
        internal static string Country61 { get { return ResourceManager.GetString("Country61", resourceCulture); } }
        internal static string Country62 { get { return ResourceManager.GetString("Country62", resourceCulture); } }
        internal static string Country63 { get { return ResourceManager.GetString("Country63", resourceCulture); } }
        internal static string Country64 { get { return ResourceManager.GetString("Country64", resourceCulture); } }
        internal static string Country65 { get { return ResourceManager.GetString("Country65", resourceCulture); } }
        internal static string Country66 { get { return ResourceManager.GetString("Country66", resourceCulture); } }
        internal static string Country67 { get { return ResourceManager.GetString("Country67", resourceCulture); } }
        internal static string Country68 { get { return ResourceManager.GetString("Country68", resourceCulture); } }
        internal static string Country69 { get { return ResourceManager.GetString("Country69", resourceCulture); } }
        internal static string Country70 { get { return ResourceManager.GetString("Country70", resourceCulture); } }
        internal static string Country71 { get { return ResourceManager.GetString("Country71", resourceCulture); } }
        internal static string Country72 { get { return ResourceManager.GetString("Country72", resourceCulture); } }
        internal static string Country73 { get { return ResourceManager.GetString("Country73", resourceCulture); } }
        internal static string Country74 { get { return ResourceManager.GetString("Country74", resourceCulture); } }
        internal static string Country75 { get { return ResourceManager.GetString("Country75", resourceCulture); } }
        internal static string Country76 { get { return ResourceManager.GetString("Country76", resourceCulture); } }
        internal static string Country77 { get { return ResourceManager.GetString("Country77", resourceCulture); } }
        internal static string Country78 { get { return ResourceManager.GetString("Country78", resourceCulture); } }
        internal static string Country79 { get { return ResourceManager.GetString("Country79", resourceCulture); } }
        internal static string Country80 { get { return ResourceManager.GetString("Country80", resourceCulture); } }
        internal static string Country81 { get { return ResourceManager.GetString("Country81", resourceCulture); } }
        internal static string Country82 { get { return ResourceManager.GetString("Country82", resourceCulture); } }
        internal static string Country83 { get { return ResourceManager.GetString("Country83", resourceCulture); } }
        internal static string Country84 { get { return ResourceManager.GetString("Country84", resourceCulture); } }
        internal static string Country85 { get { return ResourceManager.GetString("Country85", resourceCulture); } }
        internal static string Country86 { get { return ResourceManager.GetString("Country86", resourceCulture); } }
        internal static string Country87 { get { return ResourceManager.GetString("Country87", resourceCulture); } }
        internal static string Country88 { get { return ResourceManager.GetString("Country88", resourceCulture); } }
        internal static string Country89 { get { return ResourceManager.GetString("Country89", resourceCulture); } }
        internal static string Country90 { get { return ResourceManager.GetString("Country90", resourceCulture); } }
        internal static string Country91 { get { return ResourceManager.GetString("Country91", resourceCulture); } }
        internal static string Country92 { get { return ResourceManager.GetString("Country92", resourceCulture); } }
        internal static string Country93 { get { return ResourceManager.GetString("Country93", resourceCulture); } }
        internal static string Country94 { get { return ResourceManager.GetString("Country94", resourceCulture); } }
        internal static string Country95 { get { return ResourceManager.GetString("Country95", resourceCulture); } }
        internal static string Country96 { get { return ResourceManager.GetString("Country96", resourceCulture); } }
        internal static string Country97 { get { return ResourceManager.GetString("Country97", resourceCulture); } }
        internal static string Country98 { get { return ResourceManager.GetString("Country98", resourceCulture); } }
        internal static string Country99 { get { return ResourceManager.GetString("Country99", resourceCulture); } }
        internal static string Country100 { get { return ResourceManager.GetString("Country100", resourceCulture); } }
        internal static string Country101 { get { return ResourceManager.GetString("Country101", resourceCulture); } }
        internal static string Country102 { get { return ResourceManager.GetString("Country102", resourceCulture); } }
        internal static string Country103 { get { return ResourceManager.GetString("Country103", resourceCulture); } }
        internal static string Country104 { get { return ResourceManager.GetString("Country104", resourceCulture); } }
        internal static string Country105 { get { return ResourceManager.GetString("Country105", resourceCulture); } }
        internal static string Country106 { get { return ResourceManager.GetString("Country106", resourceCulture); } }
        internal static string Country107 { get { return ResourceManager.GetString("Country107", resourceCulture); } }
        internal static string Country108 { get { return ResourceManager.GetString("Country108", resourceCulture); } }
        internal static string Country109 { get { return ResourceManager.GetString("Country109", resourceCulture); } }
        internal static string Country110 { get { return ResourceManager.GetString("Country110", resourceCulture); } }
        internal static string Country111 { get { return ResourceManager.GetString("Country111", resourceCulture); } }
        internal static string Country112 { get { return ResourceManager.GetString("Country112", resourceCulture); } }
        internal static string Country113 { get { return ResourceManager.GetString("Country113", resourceCulture); } }
        internal static string Country114 { get { return ResourceManager.GetString("Country114", resourceCulture); } }
        internal static string Country115 { get { return ResourceManager.GetString("Country115", resourceCulture); } }
        internal static string Country116 { get { return ResourceManager.GetString("Country116", resourceCulture); } }
        internal static string Country117 { get { return ResourceManager.GetString("Country117", resourceCulture); } }
        internal static string Country118 { get { return ResourceManager.GetString("Country118", resourceCulture); } }
        internal static string Country119 { get { return ResourceManager.GetString("Country119", resourceCulture); } }
        internal static string Country120 { get { return ResourceManager.GetString("Country120", resourceCulture); } }
        internal static string Country121 { get { return ResourceManager.GetString("Country121", resourceCulture); } }
        internal static string Country122 { get { return ResourceManager.GetString("Country122", resourceCulture); } }
        internal static string Country123 { get { return ResourceManager.GetString("Country123", resourceCulture); } }
        internal static string Country124 { get { return ResourceManager.GetString("Country124", resourceCulture); } }
        internal static string Country125 { get { return ResourceManager.GetString("Country125", resourceCulture); } }
        internal static string Country126 { get { return ResourceManager.GetString("Country126", resourceCulture); } }
        internal static string Country127 { get { return ResourceManager.GetString("Country127", resourceCulture); } }
        internal static string Country128 { get { return ResourceManager.GetString("Country128", resourceCulture); } }
        internal static string Country129 { get { return ResourceManager.GetString("Country129", resourceCulture); } }
        internal static string Country130 { get { return ResourceManager.GetString("Country130", resourceCulture); } }
        internal static string Country131 { get { return ResourceManager.GetString("Country131", resourceCulture); } }
        internal static string Country132 { get { return ResourceManager.GetString("Country132", resourceCulture); } }
        internal static string Country133 { get { return ResourceManager.GetString("Country133", resourceCulture); } }
        internal static string Country134 { get { return ResourceManager.GetString("Country134", resourceCulture); } }
        internal static string Country135 { get { return ResourceManager.GetString("Country135", resourceCulture); } }
        internal static string Country136 { get { return ResourceManager.GetString("Country136", resourceCulture); } }
        internal static string Country137 { get { return ResourceManager.GetString("Country137", resourceCulture); } }
        internal static string Country138 { get { return ResourceManager.GetString("Country138", resourceCulture); } }
        internal static string Country139 { get { return ResourceManager.GetString("Country139", resourceCulture); } }
        internal static string Country140 { get { return ResourceManager.GetString("Country140", resourceCulture); } }
        internal static string Country141 { get { return ResourceManager.GetString("Country141", resourceCulture); } }
        internal static string Country142 { get { return ResourceManager.GetString("Country142", resourceCulture); } }
        internal static string Country143 { get { return ResourceManager.GetString("Country143", resourceCulture); } }
        internal static string Country144 { get { return ResourceManager.GetString("Country144", resourceCulture); } }
        internal static string Country145 { get { return ResourceManager.GetString("Country145", resourceCulture); } }
        internal static string Country146 { get { return ResourceManager.GetString("Country146", resourceCulture); } }
        internal static string Country147 { get { return ResourceManager.GetString("Country147", resourceCulture); } }
        internal static string Country148 { get { return ResourceManager.GetString("Country148", resourceCulture); } }
        internal static string Country149 { get { return ResourceManager.GetString("Country149", resourceCulture); } }
        internal static string Country150 { get { return ResourceManager.GetString("Country150", resourceCulture); } }
        internal static string Country151 { get { return ResourceManager.GetString("Country151", resourceCulture); } }
        internal static string Country152 { get { return ResourceManager.GetString("Country152", resourceCulture); } }
        internal static string Country153 { get { return ResourceManager.GetString("Country153", resourceCulture); } }
        internal static string Country154 { get { return ResourceManager.GetString("Country154", resourceCulture); } }
        internal static string Country155 { get { return ResourceManager.GetString("Country155", resourceCulture); } }
        internal static string Country156 { get { return ResourceManager.GetString("Country156", resourceCulture); } }
        internal static string Country157 { get { return ResourceManager.GetString("Country157", resourceCulture); } }
        internal static string Country158 { get { return ResourceManager.GetString("Country158", resourceCulture); } }
        internal static string Country159 { get { return ResourceManager.GetString("Country159", resourceCulture); } }
        internal static string Country160 { get { return ResourceManager.GetString("Country160", resourceCulture); } }
        internal static string Country161 { get { return ResourceManager.GetString("Country161", resourceCulture); } }
        internal static string Country162 { get { return ResourceManager.GetString("Country162", resourceCulture); } }
        internal static string Country163 { get { return ResourceManager.GetString("Country163", resourceCulture); } }
        internal static string Country164 { get { return ResourceManager.GetString("Country164", resourceCulture); } }
        internal static string Country165 { get { return ResourceManager.GetString("Country165", resourceCulture); } }
        internal static string Country166 { get { return ResourceManager.GetString("Country166", resourceCulture); } }
        internal static string Country167 { get { return ResourceManager.GetString("Country167", resourceCulture); } }
        internal static string Country168 { get { return ResourceManager.GetString("Country168", resourceCulture); } }
        internal static string Country169 { get { return ResourceManager.GetString("Country169", resourceCulture); } }
        internal static string Country170 { get { return ResourceManager.GetString("Country170", resourceCulture); } }
        internal static string Country171 { get { return ResourceManager.GetString("Country171", resourceCulture); } }
        internal static string Country172 { get { return ResourceManager.GetString("Country172", resourceCulture); } }
        internal static string Country173 { get { return ResourceManager.GetString("Country173", resourceCulture); } }
        internal static string Country174 { get { return ResourceManager.GetString("Country174", resourceCulture); } }
        internal static string Country175 { get { return ResourceManager.GetString("Country175", resourceCulture); } }
        internal static string Country176 { get { return ResourceManager.GetString("Country176", resourceCulture); } }
        internal static string Country177 { get { return ResourceManager.GetString("Country177", resourceCulture); } }
        internal static string Country178 { get { return ResourceManager.GetString("Country178", resourceCulture); } }
        internal static string Country179 { get { return ResourceManager.GetString("Country179", resourceCulture); } }
        internal static string Country180 { get { return ResourceManager.GetString("Country180", resourceCulture); } }
        internal static string Country181 { get { return ResourceManager.GetString("Country181", resourceCulture); } }
        internal static string Country182 { get { return ResourceManager.GetString("Country182", resourceCulture); } }
        internal static string Country183 { get { return ResourceManager.GetString("Country183", resourceCulture); } }
        internal static string Country184 { get { return ResourceManager.GetString("Country184", resourceCulture); } }
        internal static string Country185 { get { return ResourceManager.GetString("Country185", resourceCulture); } }
        internal static string Country186 { get { return ResourceManager.GetString("Country186", resourceCulture); } }
        internal static string Country187 { get { return ResourceManager.GetString("Country187", resourceCulture); } }
        internal static string Country188 { get { return ResourceManager.GetString("Country188", resourceCulture); } }
        internal static string Country189 { get { return ResourceManager.GetString("Country189", resourceCulture); } }
        internal static string Country190 { get { return ResourceManager.GetString("Country190", resourceCulture); } }
        internal static string Country191 { get { return ResourceManager.GetString("Country191", resourceCulture); } }
        internal static string Country192 { get { return ResourceManager.GetString("Country192", resourceCulture); } }
        internal static string Country193 { get { return ResourceManager.GetString("Country193", resourceCulture); } }
        internal static string Country194 { get { return ResourceManager.GetString("Country194", resourceCulture); } }
        internal static string Country195 { get { return ResourceManager.GetString("Country195", resourceCulture); } }
        internal static string Country196 { get { return ResourceManager.GetString("Country196", resourceCulture); } }
        internal static string Country197 { get { return ResourceManager.GetString("Country197", resourceCulture); } }
        internal static string Country198 { get { return ResourceManager.GetString("Country198", resourceCulture); } }
        internal static string Country199 { get { return ResourceManager.GetString("Country199", resourceCulture); } }
        internal static string Country200 { get { return ResourceManager.GetString("Country200", resourceCulture); } }
        internal static string Country201 { get { return ResourceManager.GetString("Country201", resourceCulture); } }
        internal static string Country202 { get { return ResourceManager.GetString("Country202", resourceCulture); } }
        internal static string Country203 { get { return ResourceManager.GetString("Country203", resourceCulture); } }
        internal static string Country204 { get { return ResourceManager.GetString("Country204", resourceCulture); } }
        internal static string Country205 { get { return ResourceManager.GetString("Country205", resourceCulture); } }
        internal static string Country206 { get { return ResourceManager.GetString("Country206", resourceCulture); } }
        internal static string Country207 { get { return ResourceManager.GetString("Country207", resourceCulture); } }
        internal static string Country208 { get { return ResourceManager.GetString("Country208", resourceCulture); } }
        internal static string Country209 { get { return ResourceManager.GetString("Country209", resourceCulture); } }
        internal static string Country210 { get { return ResourceManager.GetString("Country210", resourceCulture); } }
        internal static string Country211 { get { return ResourceManager.GetString("Country211", resourceCulture); } }
        internal static string Country212 { get { return ResourceManager.GetString("Country212", resourceCulture); } }
        internal static string Country213 { get { return ResourceManager.GetString("Country213", resourceCulture); } }
        internal static string Country214 { get { return ResourceManager.GetString("Country214", resourceCulture); } }
        internal static string Country215 { get { return ResourceManager.GetString("Country215", resourceCulture); } }
        internal static string Country216 { get { return ResourceManager.GetString("Country216", resourceCulture); } }
        internal static string Country217 { get { return ResourceManager.GetString("Country217", resourceCulture); } }
        internal static string Country218 { get { return ResourceManager.GetString("Country218", resourceCulture); } }
        internal static string Country219 { get { return ResourceManager.GetString("Country219", resourceCulture); } }
        internal static string Country220 { get { return ResourceManager.GetString("Country220", resourceCulture); } }
        internal static string Country221 { get { return ResourceManager.GetString("Country221", resourceCulture); } }
        internal static string Country222 { get { return ResourceManager.GetString("Country222", resourceCulture); } }
        internal static string Country223 { get { return ResourceManager.GetString("Country223", resourceCulture); } }
        internal static string Country224 { get { return ResourceManager.GetString("Country224", resourceCulture); } }
        internal static string Country225 { get { return ResourceManager.GetString("Country225", resourceCulture); } }
        internal static string Country226 { get { return ResourceManager.GetString("Country226", resourceCulture); } }
        internal static string Country227 { get { return ResourceManager.GetString("Country227", resourceCulture); } }
        internal static string Country228 { get { return ResourceManager.GetString("Country228", resourceCulture); } }
        internal static string Country229 { get { return ResourceManager.GetString("Country229", resourceCulture); } }
        internal static string Country230 { get { return ResourceManager.GetString("Country230", resourceCulture); } }
        internal static string Country231 { get { return ResourceManager.GetString("Country231", resourceCulture); } }
        internal static string Country232 { get { return ResourceManager.GetString("Country232", resourceCulture); } }
        internal static string Country233 { get { return ResourceManager.GetString("Country233", resourceCulture); } }
        internal static string Country234 { get { return ResourceManager.GetString("Country234", resourceCulture); } }
        internal static string Country235 { get { return ResourceManager.GetString("Country235", resourceCulture); } }
        internal static string Country236 { get { return ResourceManager.GetString("Country236", resourceCulture); } }
        internal static string Country237 { get { return ResourceManager.GetString("Country237", resourceCulture); } }
        internal static string Country238 { get { return ResourceManager.GetString("Country238", resourceCulture); } }
        internal static string Country239 { get { return ResourceManager.GetString("Country239", resourceCulture); } }
        internal static string Country240 { get { return ResourceManager.GetString("Country240", resourceCulture); } }
        internal static string Country241 { get { return ResourceManager.GetString("Country241", resourceCulture); } }
        internal static string Country242 { get { return ResourceManager.GetString("Country242", resourceCulture); } }
        internal static string Country243 { get { return ResourceManager.GetString("Country243", resourceCulture); } }
        internal static string Country244 { get { return ResourceManager.GetString("Country244", resourceCulture); } }
        internal static string Country245 { get { return ResourceManager.GetString("Country245", resourceCulture); } }
        internal static string Country246 { get { return ResourceManager.GetString("Country246", resourceCulture); } }
    }
}
