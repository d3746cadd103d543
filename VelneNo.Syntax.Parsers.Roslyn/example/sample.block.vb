Module Demo
    Sub Main()
End Module
