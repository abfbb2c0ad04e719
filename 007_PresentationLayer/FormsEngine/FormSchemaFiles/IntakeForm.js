var FormSchemaMetaData = {"feature":"Intake","name":"IntakeForm","sections":[{"instances":[{"fields":"visitDate"}],"name":"IntakeForm","sectionGroups":"[{\"fields\":[\"visitDate\"]}]"}],"titleBgColor":null}
var FormValidators = [  ]
var FormMetaData = 
[{"id":"visitDate"}]
var schemataFormMap = { templateType: "case", validatorMetaMap: {"case": FormValidators}, MetaDataMap: {"case": FormMetaData}, schemataMap: {"case": { "IntakeForm": FormSchemaMetaData } } }