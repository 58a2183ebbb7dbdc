-- A company with one profile, product and template token, for the README's example events.
INSERT INTO "Companies"("CompanyCode","CompanyName","TaxId","GuId","EnabledFeatures","IsDocOne","IsAutoSendMail","IsAutoSendSms","IsAutoSendRd","OutputPath")
VALUES ('C001','Example Seller','0105556123456',gen_random_uuid(),1,false,false,false,false,'/tmp/valdaria-out');
INSERT INTO "CompanyProfiles"("CompanyCode","CompanyName","TaxId","BranchNo","PostCode","ProvinceCode","DistrictCode","SubDistrictCode","BuildingNumber")
VALUES ('C0010001','Example Seller','0105556123456','00000','10110','10','1001','100101','1');
INSERT INTO "Products"("CompanyCode","ProductCode","TemplateNo","CompanyProfileCode","WorkingFlag","CustomDeliverySetting")
VALUES ('C001','P1','1','C0010001',0,0);
INSERT INTO "TemplateTokens"("Token","CompanyCode","ProductCode","TemplateNo") VALUES ('7f3c2a9e-5b1d-4e8a-9c6f-2d4b8e1a0c57','C001','P1','1');
